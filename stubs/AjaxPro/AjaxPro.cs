// Замена библиотеки AjaxPro (в NuGet её нет): RegisterTypeForAjax пишет на страницу клиентский
// объект с методами [AjaxMethod] класса; обработчик ajaxpro/*.ashx (Web.config) вызывает метод
// на новом экземпляре класса страницы с сессией пользователя и отвечает JSON {"value":…} или {"error":…}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.SessionState;
using System.Web.UI;

namespace AjaxPro
{
    public enum HttpSessionStateRequirement { None, Read, ReadWrite }

    [AttributeUsage(AttributeTargets.Method)]
    public class AjaxMethodAttribute : Attribute
    {
        public AjaxMethodAttribute() { }
        /// <summary>
        /// The requirement argument is ignored in this stub: the handler always implements
        /// IRequiresSessionState, so every call gets read-write session access. The real AjaxPro
        /// library uses this argument to decide whether a method may use the session.
        /// </summary>
        public AjaxMethodAttribute(HttpSessionStateRequirement requireSessionState) { }
    }

    public static class Utility
    {
        /// <summary>Пишет на текущую страницу клиентский объект-посредник для методов типа</summary>
        public static void RegisterTypeForAjax(Type type)
        {
            Page page = HttpContext.Current.Handler as Page;
            StringBuilder js = new StringBuilder();
            js.Append("function AjaxProCall(t,m,a){var c=null;a=Array.prototype.slice.call(a);if(a.length&&typeof a[a.length-1]=='function')c=a.pop();" +
                "var x=new XMLHttpRequest();x.open('POST','ajaxpro/'+t+'.ashx',c!=null);x.setRequestHeader('X-AjaxPro-Method',m);" +
                "var r=function(){var o;try{o=JSON.parse(x.responseText);}catch(e){o={error:x.responseText};}return o;};" +
                "if(c!=null){x.onreadystatechange=function(){if(x.readyState==4)c(r());};x.send(JSON.stringify(a));return null;}" +
                "x.send(JSON.stringify(a));return r();}\n");
            js.AppendFormat("var {0}={{}};\n", type.Name);
            foreach (MethodInfo m in type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static))
                if (m.IsDefined(typeof(AjaxMethodAttribute), true))
                    js.AppendFormat("{0}.{1}=function(){{return AjaxProCall('{2}','{1}',arguments);}};\n", type.Name, m.Name, type.FullName);
            page.ClientScript.RegisterClientScriptBlock(typeof(Utility), type.FullName, js.ToString(), true);
        }
    }

    /// <summary>Обработчик вызовов ajaxpro/&lt;полное имя типа&gt;.ashx</summary>
    public class AjaxHandlerFactory : IHttpHandlerFactory
    {
        private class Handler : IHttpHandler, IRequiresSessionState
        {
            public bool IsReusable { get { return false; } }

            public void ProcessRequest(HttpContext context)
            {
                JavaScriptSerializer json = new JavaScriptSerializer();
                Dictionary<string, object> answer = new Dictionary<string, object>();
                try
                {
                    string typeName = Path.GetFileNameWithoutExtension(context.Request.FilePath);
                    Type type = null;
                    foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                        if ((type = a.GetType(typeName)) != null)
                            break;
                    MethodInfo method = type == null ? null : type.GetMethod(context.Request.Headers["X-AjaxPro-Method"] ?? "");
                    if (method == null || !method.IsDefined(typeof(AjaxMethodAttribute), true))
                        throw new InvalidOperationException("Метод не найден");
                    string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    object[] posted = string.IsNullOrEmpty(body) ? new object[0] : json.Deserialize<object[]>(body);
                    ParameterInfo[] pars = method.GetParameters();
                    object[] args = new object[pars.Length];
                    for (int i = 0; i < pars.Length; i++)
                        args[i] = json.ConvertToType(i < posted.Length ? posted[i] : null, pars[i].ParameterType);
                    object target = method.IsStatic ? null : Activator.CreateInstance(type);
                    answer["value"] = method.Invoke(target, args);
                }
                catch (Exception ex)
                {
                    while (ex.InnerException != null)
                        ex = ex.InnerException;
                    answer["error"] = ex.Message;
                }
                context.Response.ContentType = "application/json";
                context.Response.Write(json.Serialize(answer));
            }
        }

        public IHttpHandler GetHandler(HttpContext context, string requestType, string url, string pathTranslated)
        {
            return new Handler();
        }

        public void ReleaseHandler(IHttpHandler handler) { }
    }
}
