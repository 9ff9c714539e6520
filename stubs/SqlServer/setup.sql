-- Part of the SQL Server stand-in: SQL Server built-ins that the project's SQL uses and PostgreSQL lacks.
CREATE FUNCTION isnull(value anyelement, replacement anyelement) RETURNS anyelement
    LANGUAGE sql IMMUTABLE AS $$ SELECT coalesce(value, replacement) $$;

-- CHARINDEX(find, within): the 1-based place of find in within, 0 when it is not there.
CREATE FUNCTION charindex(find text, within text) RETURNS int
    LANGUAGE sql IMMUTABLE AS $$ SELECT strpos(within, find) $$;
