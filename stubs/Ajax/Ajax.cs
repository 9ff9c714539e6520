// Stand-in for Ajax.NET (namespace Ajax), which no package registry serves here.
// Only what the page calls: Utility.RegisterTypeForAjax writes a JavaScript proxy for a type
// into the page, and AjaxHandlerFactory (registered in web.config) runs the proxy's calls of
// the type's [AjaxMethod] methods, with the session state, and answers { value, error } as JSON.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.SessionState;
using System.Web.UI;

namespace Ajax
{
    /// <summary>
    /// Ajax.NET's enum also has None and Read; only ReadWrite exists in this stub.
    /// </summary>
    public enum HttpSessionStateRequirement
    {
        ReadWrite
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class AjaxMethodAttribute : Attribute
    {
        /// <summary>
        /// The requirement is ignored: every method gets read-write session through AjaxHandler's
        /// IRequiresSessionState, whereas Ajax.NET gives a method the session only as its attribute
        /// asks.
        /// </summary>
        public AjaxMethodAttribute(HttpSessionStateRequirement requireSessionState)
        {
        }
    }

    public static class Utility
    {
        private const string CoreScript =
            "var AjaxStandIn = { call: function (url, args, callback) {" +
            " var xhr = new XMLHttpRequest(); xhr.open('POST', url, true);" +
            " xhr.setRequestHeader('Content-Type', 'application/json; charset=utf-8');" +
            " xhr.onreadystatechange = function () { if (xhr.readyState != 4) return; var res;" +
            " try { res = JSON.parse(xhr.responseText); } catch (e) { res = { value: null, error: 'HTTP ' + xhr.status }; }" +
            " if (callback) callback(res); };" +
            " xhr.send(JSON.stringify(args)); } };\n";

        /// <summary>Adds to the current page the client proxy of the type: one function per [AjaxMethod] method.</summary>
        public static void RegisterTypeForAjax(Type type)
        {
            Page page = (Page)HttpContext.Current.Handler;
            string url = VirtualPathUtility.ToAbsolute("~/ajax.ashx") + "?type=" + HttpUtility.UrlEncode(type.FullName) + "&method=";
            StringBuilder proxy = new StringBuilder("var " + type.Name + " = {");
            string separator = "";
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static))
            {
                if (!Attribute.IsDefined(method, typeof(AjaxMethodAttribute)))
                {
                    continue;
                }
                List<string> names = new List<string>();
                foreach (ParameterInfo parameter in method.GetParameters())
                {
                    names.Add(parameter.Name);
                }
                string arguments = string.Join(", ", names.ToArray());
                proxy.Append(separator + "\n " + method.Name + ": function (" + arguments + (names.Count > 0 ? ", " : "") + "callback) {" +
                    " AjaxStandIn.call('" + url + HttpUtility.UrlEncode(method.Name) + "', [" + arguments + "], callback); }");
                separator = ",";
            }
            proxy.Append("\n};\n");
            page.ClientScript.RegisterClientScriptBlock(typeof(Utility), "core", CoreScript, true);
            page.ClientScript.RegisterClientScriptBlock(typeof(Utility), type.FullName, proxy.ToString(), true);
        }
    }

    /// <summary>Finds the [AjaxMethod] method a proxy call names and hands out its handler.</summary>
    public class AjaxHandlerFactory : IHttpHandlerFactory
    {
        public IHttpHandler GetHandler(HttpContext context, string requestType, string url, string pathTranslated)
        {
            Type type = FindType(context.Request.QueryString["type"]);
            MethodInfo method = type == null ? null : type.GetMethod(context.Request.QueryString["method"] ?? "");
            if (method == null || !Attribute.IsDefined(method, typeof(AjaxMethodAttribute)))
            {
                throw new HttpException(404, "No such Ajax method");
            }
            return new AjaxHandler(type, method);
        }

        public void ReleaseHandler(IHttpHandler handler)
        {
        }

        private static Type FindType(string fullName)
        {
            if (string.IsNullOrEmpty(fullName))
            {
                return null;
            }
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(fullName, false);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }
    }

    public class AjaxHandler : IHttpHandler, IRequiresSessionState
    {
        private readonly Type type;
        private readonly MethodInfo method;

        public AjaxHandler(Type type, MethodInfo method)
        {
            this.type = type;
            this.method = method;
        }

        public bool IsReusable
        {
            get { return false; }
        }

        /// <summary>Reads the JSON array of arguments, calls the method and answers { value, error }.</summary>
        public void ProcessRequest(HttpContext context)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            serializer.MaxJsonLength = int.MaxValue;
            object value = null;
            string error = null;
            try
            {
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                object[] posted = body.Trim() == "" ? new object[0] : (object[])serializer.DeserializeObject(body);
                ParameterInfo[] parameters = method.GetParameters();
                if (posted.Length != parameters.Length)
                {
                    throw new ArgumentException(method.Name + " takes " + parameters.Length + " arguments, not " + posted.Length);
                }
                object[] arguments = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                {
                    arguments[i] = posted[i] == null ? null : Convert.ChangeType(posted[i], parameters[i].ParameterType, CultureInfo.InvariantCulture);
                }
                object target = method.IsStatic ? null : Activator.CreateInstance(type);
                value = ToJsonValue(method.Invoke(target, arguments));
            }
            catch (TargetInvocationException ex)
            {
                error = ex.InnerException.Message;
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            Dictionary<string, object> answer = new Dictionary<string, object>();
            answer["value"] = value;
            answer["error"] = error;
            context.Response.ContentType = "application/json";
            context.Response.Write(serializer.Serialize(answer));
        }

        private static object ToJsonValue(object value)
        {
            DataTable table = value as DataTable;
            if (table == null)
            {
                return value;
            }
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            foreach (DataRow row in table.Rows)
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                foreach (DataColumn column in table.Columns)
                {
                    item[column.ColumnName] = row.IsNull(column) ? null : row[column];
                }
                rows.Add(item);
            }
            Dictionary<string, object> result = new Dictionary<string, object>();
            result["Rows"] = rows;
            return result;
        }
    }
}
