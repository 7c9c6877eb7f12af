// Does the station program's part: creates the named class of the station service with its
// parameterless constructor, calls the method with the given arguments, and prints the return
// value and every out parameter.
//   Station <class> <method> [arguments...]
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using SydaDor.eMES.DLLService;

class Program
{
    static int Main(string[] args)
    {
        // The class and the method name are both required; anything after them is passed to the
        // method as input. A usage error exits with code 2, like a missing method below.
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: Station <BELVILIN|LCMESHelper|MESHelper|LocalService> <method> [arguments...]");
            return 2;
        }
        // The station classes' config path comes from the IniFolder app setting, and the folder is
        // created when it does not exist yet.
        LocalService.LOCAL_ULP_CONFIG_PATH = ConfigurationManager.AppSettings["IniFolder"];
        Directory.CreateDirectory(LocalService.LOCAL_ULP_CONFIG_PATH);

        // The class is looked up by full name in the assembly that defines MESHelper; throwOnError
        // makes an unknown class name throw instead of returning null.
        Type type = typeof(MESHelper).Assembly.GetType("SydaDor.eMES.DLLService." + args[0], true);
        string[] inputs = args.Skip(2).ToArray();
        // The overload is chosen by name and by how many non-out parameters it has, the first
        // match winning. For example, "Station MESHelper Foo a b" matches a Foo with two inputs
        // and any number of out parameters.
        MethodInfo method = type.GetMethods().FirstOrDefault(m => m.Name == args[1]
            && m.GetParameters().Count(p => !p.IsOut) == inputs.Length);
        if (method == null)
        {
            Console.Error.WriteLine("{0} has no public method {1} with {2} input(s)", args[0], args[1], inputs.Length);
            return 2;
        }
        ParameterInfo[] parameters = method.GetParameters();
        object[] values = new object[parameters.Length];
        int next = 0;
        // Out slots stay null, and the inputs are used left to right for the other parameters,
        // each converted from text to its parameter's type.
        for (int i = 0; i < parameters.Length; i++)
        {
            if (!parameters[i].IsOut)
            {
                values[i] = Convert.ChangeType(inputs[next++], parameters[i].ParameterType);
            }
        }
        object instance = method.IsStatic ? null : Activator.CreateInstance(type);
        object result = method.Invoke(instance, values);
        Console.WriteLine("return: {0}", result ?? "(null)");
        // Invoke writes out values back into the values array, so they can be read from it after
        // the call.
        for (int i = 0; i < parameters.Length; i++)
        {
            if (parameters[i].IsOut)
            {
                Console.WriteLine("{0}: {1}", parameters[i].Name, values[i]);
            }
        }
        return 0;
    }
}
