// Stand-in for the game: loads a mod folder as the game does, its Assemblies/*.dll and then every
// XML file under Defs/ into DefDatabase. What the stand-in does not use, such as verb properties,
// is passed over.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Verse
{
    public static class ModLoader
    {
        public static void LoadModFolder(string folder)
        {
            foreach (string dll in Directory.GetFiles(Path.Combine(folder, "Assemblies"), "*.dll"))
            {
                string name = AssemblyName.GetAssemblyName(dll).Name;
                if (!AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == name))
                {
                    Assembly.LoadFrom(dll);
                }
            }

            // A field that names another def is set once every def is loaded.
            List<Action> crossReferences = new List<Action>();
            foreach (string file in Directory.GetFiles(Path.Combine(folder, "Defs"), "*.xml", SearchOption.AllDirectories))
            {
                foreach (XElement element in XDocument.Load(file).Root.Elements())
                {
                    Def def = (Def)Read(element, GenTypes.Named(element.Name.LocalName), crossReferences);
                    Database(def.GetType()).GetMethod("Add").Invoke(null, new object[] { def });
                }
            }

            crossReferences.ForEach(set => set());
        }

        private static Type Database(Type defType) => typeof(DefDatabase<>).MakeGenericType(defType);

        // The element's Class attribute, where there is one, names the type to make; each child
        // element sets the public field of its name.
        private static object Read(XElement element, Type type, List<Action> crossReferences)
        {
            string className = (string)element.Attribute("Class");
            object obj = Activator.CreateInstance(className == null ? type : GenTypes.Named(className));
            foreach (XElement child in element.Elements())
            {
                FieldInfo field = obj.GetType().GetField(child.Name.LocalName);
                if (field == null)
                {
                    continue;
                }

                Type fieldType = field.FieldType;

                if (typeof(Def).IsAssignableFrom(fieldType))
                {
                    crossReferences.Add(() => field.SetValue(obj,
                        Database(fieldType).GetMethod("GetNamedSilentFail").Invoke(null, new object[] { child.Value })));
                }
                else if (typeof(IList).IsAssignableFrom(fieldType))
                {
                    IList list = (IList)Activator.CreateInstance(fieldType);
                    foreach (XElement item in child.Elements("li"))
                    {
                        list.Add(Read(item, fieldType.GetGenericArguments()[0], crossReferences));
                    }

                    field.SetValue(obj, list);
                }
                else
                {
                    field.SetValue(obj, fieldType == typeof(Type)
                        ? GenTypes.Named(child.Value)
                        : Convert.ChangeType(child.Value, fieldType, CultureInfo.InvariantCulture));
                }
            }

            return obj;
        }
    }
}
