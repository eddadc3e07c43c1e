// The start: the engine's calls of the module's public methods and of its business objects, as the command line names them.
//
//   LayoutModule.Method name=value ...            a public method of the module: the overload whose parameters are the names given
//   Class.Member[.Member] this=KEY name=value ...  a member of a business object of the module (Class: ImageIdentifier, Schema, ...),
//                                                 loaded by its key (a number) or its name; the last member is a method, or a
//                                                 property (read, or set by value=... where no method of that name takes value)
//   Class.Method name=value ...                   a method of another class of the module (SvgGradient): the object is made with its
//                                                 constructor and given the named properties first
//   Import into=Class.Collection this=KEY file=FILE  the engine's import of layout data: the elements under the file's root element
//                                                 become items of the collection, through the objects' data-exchange hooks
//
// A parameter of a business object's type is handed as that object, loaded by its key or name (of an abstract type: an object of the
// called object's class); each object is loaded once a request, so later calls see what earlier ones did to it (as the engine's code
// holds an object between its calls). A string[] is given as ;-separated values. A parameter of the shop manager's type is handed the
// request's shop manager (shopManager=this). A Task is awaited; a table is shown as its name=value pairs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml;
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
                List<string> given = parameters.Keys.Cast<string>().Where(k => k != "this").ToList();
                object target = parts[0] == "LayoutModule" ? Module : Target(parts[0], parameters, given);
                for (int i = 1; i < parts.Length - 1; i++) target = target.GetType().GetProperty(parts[i]).GetValue(target, null);
                string member = parts[parts.Length - 1];
                MethodInfo method = target.GetType().GetMethods().FirstOrDefault(m => m.Name == member && m.GetParameters().Length == given.Count
                    && m.GetParameters().All(p => given.Contains(p.Name, StringComparer.OrdinalIgnoreCase)));
                if (method != null)
                {
                    object result = method.Invoke(target, method.GetParameters().Select(p => Value(p.ParameterType.IsAbstract && typeof(BaseBusinessObject).IsAssignableFrom(p.ParameterType)
                        ? target.GetType() : p.ParameterType, parameters[p.Name])).ToArray());
                    Task task = result as Task;
                    if (task != null) result = Awaited(task, method.ReturnType);
                    return method.ReturnType == typeof(void) || method.ReturnType == typeof(Task) ? "done" : Show(result);
                }
                PropertyInfo property = target.GetType().GetProperty(member);
                if (property == null) throw new MissingMemberException(target.GetType().Name, member + " with the given parameters");
                if (!parameters.ContainsKey("value")) return Show(property.GetValue(target, null));
                property.SetValue(target, Value(property.PropertyType, parameters["value"]), null);
                return "done";
            }
            catch (Exception e) { return Failed(e); }
        }

        /// <summary>The engine's import of layout data into a collection of a business object; the saved items.</summary>
        public string Import(InShopModuleParametersTable parameters)
        {
            try
            {
                string[] into = Convert.ToString(parameters["into"]).Split('.');
                object owner = Target(into[0], parameters, new List<string>());
                XmlDocument xml = new XmlDocument();
                xml.Load(Convert.ToString(parameters["file"]));
                return Show(DataExchange.Import((BasicCollection)owner.GetType().GetProperty(into[1]).GetValue(owner, null), xml.DocumentElement));
            }
            catch (Exception e) { return Failed(e); }
        }

        static string Failed(Exception e)
        {
            if (e is TargetInvocationException) e = e.InnerException;
            return e.GetType().Name + ": " + e.Message;
        }

        /// <summary>The object of a class of the module: a business object by this=KEY|NAME, else one made with its constructor and
        /// given the named properties (which are then no parameters of the call).</summary>
        object Target(string className, InShopModuleParametersTable parameters, List<string> given)
        {
            Type type = typeof(Layout.LayoutModule).Assembly.GetType("Quaretix.InShop.LayoutModule." + className, true);
            if (typeof(BaseBusinessObject).IsAssignableFrom(type)) return Value(type, parameters["this"]);
            object target = Activator.CreateInstance(type);
            foreach (PropertyInfo property in type.GetProperties().Where(p => p.CanWrite && parameters.ContainsKey(p.Name)))
            {
                property.SetValue(target, Value(property.PropertyType, parameters[property.Name]), null);
                given.RemoveAll(k => k.Equals(property.Name, StringComparison.OrdinalIgnoreCase));
            }
            return target;
        }

        /// <summary>The result of an awaited Task, null for a Task without one.</summary>
        static object Awaited(Task task, Type returnType)
        {
            task.GetAwaiter().GetResult();
            return returnType.IsGenericType ? returnType.GetProperty("Result").GetValue(task, null) : null;
        }

        /// <summary>A parameter's value in the type the call takes; a business object by its key or name.</summary>
        object Value(Type type, object value)
        {
            if (typeof(IBaseShopManager).IsAssignableFrom(type)) return Manager; // the engine's shop manager of the request
            if (type == typeof(string[]) && value is string) return ((string)value).Split(';');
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
            if (result is Layout.LayoutInfo) return Show((Layout.LayoutInfo)result);
            if (result is GlobalSectionChangeLogItem) result = ((GlobalSectionChangeLogItem)result).Values;
            IDictionary table = result as IDictionary;
            if (table != null) return "{" + string.Join(", ", table.Keys.Cast<object>().OrderBy(k => Convert.ToString(k), StringComparer.Ordinal).Select(k => k + "=" + Show(table[k]))) + "}";
            if (result is IEnumerable && !(result is string)) return "[" + string.Join(", ", ((IEnumerable)result).Cast<object>().Select(Show)) + "]";
            return result == null ? "null" : Convert.ToString(result);
        }
    }
}
