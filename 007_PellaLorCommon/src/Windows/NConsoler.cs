using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.RegularExpressions;

namespace PellaLor.Common.Windows
{
    /// <summary>
    /// Command-line dispatcher: the first argument names a public static [Action] method of the
    /// target type, the following plain arguments fill its [Required] parameters in order, and
    /// switches fill its [Optional] ones (/name:value, /name for true, /-name for false; an array
    /// parameter takes every switch of its name). With no action, or an unknown one, it writes the
    /// usage text instead.
    /// </summary>
    public static class NConsoler
    {
        private static readonly Regex SwitchPattern = new Regex(@"^/(\?|-?\w+(:.*)?)$", RegexOptions.Singleline);

        #region Public methods

        public static void Run(Type targetType, string[] args)
        {
            Run(targetType, args, new ConsoleMessenger());
        }

        #endregion

        #region Private methods

        private static void Run(Type targetType, string[] args, IMessenger messenger)
        {
            List<MethodInfo> actions = new List<MethodInfo>();
            foreach (MethodInfo method in targetType.GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                if (method.IsDefined(typeof(ActionAttribute), false))
                    actions.Add(method);
            }

            if (args.Length == 0 || IsSwitch(args[0]))
            {
                WriteUsage(actions, messenger);
                return;
            }

            MethodInfo action = actions.Find(m => string.Equals(m.Name, args[0], StringComparison.OrdinalIgnoreCase));
            if (action == null)
            {
                Fail("Unknown action: " + args[0], actions, messenger);
                return;
            }

            object[] values;
            string error = BindParameters(action, args, out values);
            if (error != null)
            {
                Fail(error, new List<MethodInfo> { action }, messenger);
                return;
            }

            try
            {
                action.Invoke(null, values);
            }
            catch (TargetInvocationException ex)
            {
                // The action's own exception goes on to the caller, with its stack trace.
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }

        /// <summary>
        /// Returns null when every argument found its parameter, else what was wrong.
        /// </summary>
        private static string BindParameters(MethodInfo action, string[] args, out object[] values)
        {
            ParameterInfo[] parameters = action.GetParameters();
            values = new object[parameters.Length];
            List<string> positional = new List<string>();
            Dictionary<string, List<string>> switches = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

            for (int i = 1; i < args.Length; i++)
            {
                if (!IsSwitch(args[i]))
                {
                    positional.Add(args[i]);
                    continue;
                }

                string name = args[i].Substring(1);
                string value = "True";
                int colon = name.IndexOf(':');
                if (colon >= 0)
                {
                    value = name.Substring(colon + 1);
                    name = name.Substring(0, colon);
                }
                else if (name.StartsWith("-"))
                {
                    name = name.Substring(1);
                    value = "False";
                }

                if (!switches.ContainsKey(name))
                    switches[name] = new List<string>();
                switches[name].Add(value);
            }

            int next = 0;
            try
            {
                for (int i = 0; i < parameters.Length; i++)
                {
                    ParameterInfo parameter = parameters[i];
                    OptionalAttribute optional = (OptionalAttribute)Attribute.GetCustomAttribute(parameter, typeof(OptionalAttribute));
                    if (optional == null)
                    {
                        if (next >= positional.Count)
                            return "Missing required parameter: " + parameter.Name;
                        values[i] = Convert(new List<string> { positional[next++] }, parameter.ParameterType);
                    }
                    else if (switches.ContainsKey(parameter.Name))
                    {
                        values[i] = Convert(switches[parameter.Name], parameter.ParameterType);
                        switches.Remove(parameter.Name);
                    }
                    else
                    {
                        values[i] = optional.DefaultValue;
                    }
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is ArgumentException)
            {
                return "Invalid parameter value: " + ex.Message;
            }

            if (next < positional.Count)
                return "Unexpected parameter: " + positional[next];
            foreach (string name in switches.Keys)
                return "Unknown switch: /" + name;
            return null;
        }

        private static object Convert(List<string> texts, Type type)
        {
            if (type.IsArray)
            {
                // The values of an array come as /name:a+b+c (the update helper's /servicesToRestart:"A"+"B"), or with
                // the switch repeated.
                List<string> values = new List<string>();
                foreach (string value in texts)
                    values.AddRange(value.Split('+'));
                Array array = Array.CreateInstance(type.GetElementType(), values.Count);
                for (int i = 0; i < values.Count; i++)
                    array.SetValue(Convert(new List<string> { values[i] }, type.GetElementType()), i);
                return array;
            }

            string text = texts[texts.Count - 1];
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A switch is /name, /-name or /name:value (or /? for the usage); an argument such as a
        /// Unix path, which has no plain name after the slash, is a plain argument.
        /// </summary>
        private static bool IsSwitch(string argument)
        {
            return SwitchPattern.IsMatch(argument);
        }

        private static void Fail(string error, List<MethodInfo> actions, IMessenger messenger)
        {
            messenger.Write(error);
            WriteUsage(actions, messenger);
            Environment.ExitCode = 1;
        }

        private static void WriteUsage(List<MethodInfo> actions, IMessenger messenger)
        {
            messenger.Write("Usage: " + Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName) + " <action> <required parameters> [/optionalParameter:value]");
            messenger.Write("Actions:");
            foreach (MethodInfo action in actions)
            {
                StringBuilder line = new StringBuilder("    " + action.Name);
                foreach (ParameterInfo parameter in action.GetParameters())
                {
                    OptionalAttribute optional = (OptionalAttribute)Attribute.GetCustomAttribute(parameter, typeof(OptionalAttribute));
                    if (optional == null)
                        line.Append(" " + parameter.Name);
                    else
                        line.Append(" [/" + parameter.Name + ":" + FormatDefault(optional.DefaultValue) + "]");
                }
                messenger.Write(line.ToString());
            }
        }

        private static string FormatDefault(object value)
        {
            if (value is Array)
                return "...";
            return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
