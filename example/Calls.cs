// The start: the engine's calls of the module's public methods and of its business objects, as the command line names them.
//
//   LayoutModule.Method name=value ...            a public method of the module: the overload whose parameters are the names given
//   Class.Member[.Member] this=KEY name=value ...  a member of a business object of the module (Class: ImageIdentifier, Schema, ...),
//                                                 loaded by its key (a number) or its name; the last member is a method, or a
//                                                 property (read, or set by value=...)
//
// A parameter of a business object's type is handed as that object, loaded by its key or name; each object is loaded once a
// request, so later calls see what earlier ones did to it (as the engine's code holds an object between its calls).
// A parameter of the shop manager's type is handed the request's shop manager (shopManager=this).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.DatabaseLayer;
using Quaretix.InShop.Modules;
using Layout = Quaretix.InShop.LayoutModule;

namespace Quaretix.InShop.Example
{
    public partial class Request
    {
        readonly Dictionary<string, object> _Objects = new Dictionary<string, object>();

        public static bool IsCall(string name) { return name.IndexOf('.') > 0; }

        /// <summary>Runs a public call; its result, "done", or the exception it threw.</summary>
        public string Call(string name, InShopModuleParametersTable parameters)
        {
            string[] parts = name.Split('.');
            try
            {
                object target = parts[0] == "LayoutModule" ? Module : Value(typeof(Layout.LayoutModule).Assembly.GetType("Quaretix.InShop.LayoutModule." + parts[0], true), parameters["this"]);
                for (int i = 1; i < parts.Length - 1; i++) target = target.GetType().GetProperty(parts[i]).GetValue(target, null);
                string member = parts[parts.Length - 1];
                List<string> given = parameters.Keys.Cast<string>().Where(k => k != "this" && k != "value").ToList();
                MethodInfo method = target.GetType().GetMethods().FirstOrDefault(m => m.Name == member && m.GetParameters().Length == given.Count
                    && m.GetParameters().All(p => given.Contains(p.Name, StringComparer.OrdinalIgnoreCase)));
                if (method != null)
                {
                    object result = method.Invoke(target, method.GetParameters().Select(p => Value(p.ParameterType, parameters[p.Name])).ToArray());
                    return method.ReturnType == typeof(void) ? "done" : Show(result);
                }
                PropertyInfo property = target.GetType().GetProperty(member);
                if (!parameters.ContainsKey("value")) return Show(property.GetValue(target, null));
                property.SetValue(target, Value(property.PropertyType, parameters["value"]), null);
                return "done";
            }
            catch (Exception e)
            {
                if (e is TargetInvocationException) e = e.InnerException;
                return e.GetType().Name + ": " + e.Message;
            }
        }

        /// <summary>A parameter's value in the type the call takes; a business object by its key or name.</summary>
        object Value(Type type, object value)
        {
            if (type.IsInstanceOfType(Manager)) return Manager; // the engine's shop manager of the request
            if (!typeof(BaseBusinessObject).IsAssignableFrom(type)) return DBEngine.ToType(value, type);
            string key = type.Name + ":" + value;
            object o;
            if (!_Objects.TryGetValue(key, out o))
            {
                int id;
                o = Activator.CreateInstance(type, Manager.BusinessCore, int.TryParse((string)value, out id) ? (object)id : value);
                _Objects[key] = o;
            }
            return o;
        }

        static string Show(object result)
        {
            BaseBusinessObject o = result as BaseBusinessObject;
            if (o != null) return o.GetType().Name + " " + o.PrimaryKey;
            if (result is IEnumerable && !(result is string)) return "[" + string.Join(", ", ((IEnumerable)result).Cast<object>().Select(Show)) + "]";
            return result == null ? "null" : Convert.ToString(result);
        }
    }
}
