// Stand-in for Medialon Manager's OpenCap server (not the real product), written for the Alrotec project.
using System;
using System.Collections.Generic;
using System.Xml;

namespace MedialonManager
{
    /// <summary>An EnumData item: the shown Name and the Value used on the wire.</summary>
    public sealed record EnumItem(string Name, string Value);

    /// <summary>Type is the OpenCap data type: IntegerData, RealData, EnumData, TimeData, DateData or StringData.</summary>
    public sealed class SharedVariable
    {
        public string Name, Type = "StringData", Value = "";
        public List<EnumItem> Items = new List<EnumItem>();
    }

    /// <summary>State is "stopped", "running" or "paused".</summary>
    public sealed class ManagerTask
    {
        public string Name, Description = "", State = "stopped";
    }

    public sealed class SharedGroup
    {
        public string Name;
        public List<SharedVariable> Variables = new List<SharedVariable>();
        public List<ManagerTask> Tasks = new List<ManagerTask>();
    }

    /// <summary>
    /// The shared groups served. File format (see example.xml):
    /// &lt;manager&gt;&lt;group name='G'&gt;&lt;variable name='V' type='EnumData' value='0'&gt;&lt;item Name='Off' Value='0'/&gt;&lt;/variable&gt;
    /// &lt;task name='T' description='' state='stopped'/&gt;&lt;/group&gt;&lt;/manager&gt;
    /// </summary>
    public sealed class ManagerModel
    {
        public List<SharedGroup> Groups = new List<SharedGroup>();

        public static ManagerModel Load(string path)
        {
            var doc = new XmlDocument();
            doc.Load(path);
            return FromDocument(doc);
        }

        public static ManagerModel Parse(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return FromDocument(doc);
        }

        static ManagerModel FromDocument(XmlDocument doc)
        {
            var model = new ManagerModel();
            foreach (XmlElement g in doc.DocumentElement.SelectNodes("group"))
            {
                var group = new SharedGroup { Name = g.GetAttribute("name") };
                foreach (XmlElement v in g.SelectNodes("variable"))
                {
                    var variable = new SharedVariable { Name = v.GetAttribute("name"), Value = v.GetAttribute("value") };
                    if (v.HasAttribute("type"))
                        variable.Type = v.GetAttribute("type");
                    foreach (XmlElement item in v.SelectNodes("item"))
                        variable.Items.Add(new EnumItem(item.GetAttribute("Name"), item.GetAttribute("Value")));
                    group.Variables.Add(variable);
                }
                foreach (XmlElement t in g.SelectNodes("task"))
                {
                    var task = new ManagerTask { Name = t.GetAttribute("name"), Description = t.GetAttribute("description") };
                    if (t.HasAttribute("state"))
                        task.State = t.GetAttribute("state");
                    group.Tasks.Add(task);
                }
                model.Groups.Add(group);
            }
            return model;
        }

        static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        public SharedGroup FindGroup(string name) => Groups.Find(g => Same(g.Name, name));

        /// <summary>Finds a variable by its own name (as OpenCap names it), in the first group that holds it.</summary>
        public SharedVariable FindVariable(string name, out SharedGroup group)
        {
            foreach (SharedGroup g in Groups)
            {
                group = g;
                SharedVariable v = g.Variables.Find(x => Same(x.Name, name));
                if (v != null)
                    return v;
            }
            group = null;
            return null;
        }

        /// <summary>Finds a task by its own name, in the first group that holds it.</summary>
        public ManagerTask FindTask(string name)
        {
            foreach (SharedGroup g in Groups)
            {
                ManagerTask task = g.Tasks.Find(t => Same(t.Name, name));
                if (task != null)
                    return task;
            }
            return null;
        }
    }
}
