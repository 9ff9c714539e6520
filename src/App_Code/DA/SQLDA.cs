using System.Data;

namespace DA
{
    /// <summary>The older name of SQLHelper's dataset call.</summary>
    public static class SQLDA
    {
        public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText)
        {
            return SQLHelper.ExecuteDataset(connectionString, commandType, commandText);
        }
    }
}
