using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Diagnostics;

namespace Dalnorex.Interactions
{
    // Points out which node parameter links to which dynamic
    // parameter at construction
    public struct ParamReference
    {
        /// <summary>
        /// NodeID matches TimelineNode.ID, so a reference survives reordering of the timeline list.
        /// </summary>
        public int NodeID { get; set; } // Refers to timeline ID, not list index
        public string Parameter { get; set; } // Name of field in node
    }

    /* InteractionSequence<T> manages a set of nodes for creating
     * InteractionSequences. In addition to representing and editing
     * a sequence, it manages a list of unknown dynamic parameters.
     * 
     * Those parameters are then mapped to nodes, and can be filled
     * in at runtime.
     * 
     * Call PrepareForUse() before generating any Runtime objects
     */
    public class InteractionSequence<T> : InteractionSequenceInterface
    {
        //contains key=node.ID, value=node_parameters, where node_parameters is a
        //list of delegates for setting node parameter
        Dictionary<int, List<Action<T, TimelineNode>>> ParameterUseTable;

        // The name of the type of T to assign a value to
        string _name;
        /// <summary>
        /// Returned by ToString, so a null Name gives a null string from ToString.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        // The actual timeline (to be adjusted via Editor)
        List<TimelineNode> _timeline;
        public List<TimelineNode> Timeline
        {
            get { return _timeline; }
            set { _timeline = value; }
        }

        // Key = T property, Value = list of parameter references
        Dictionary<string, List<ParamReference>> _paramMap;
        public Dictionary<string, List<ParamReference>> ParameterMapping
        {
            get { return _paramMap; }
            set { _paramMap = value; }
        }

        public override string ToString()
        {
            return Name;
        }

        // Reconstructs a parameter mapping dictionary
        public void ResetParameterMapping()
        {
            // All existing links are discarded; every public property of T starts with an empty
            // reference list.
            ParameterMapping = new Dictionary<string, List<ParamReference>>();
            PropertyInfo[] props = typeof(T).GetProperties();
            foreach (PropertyInfo prop in props)
            {
                ParameterMapping.Add(prop.Name, new List<ParamReference>());
            }
        }

        /// <summary>
        /// Keeps links for properties of T that still exist, adds empty lists for new ones and
        /// drops entries whose property is gone.
        /// </summary>
        public void UpdateParameterMapping()
        {
            Dictionary<string, bool> stillExists = new Dictionary<string, bool>();
            foreach (KeyValuePair<string, List<ParamReference>> record in ParameterMapping)
            {
                // Every known key starts as stale; only keys matched to a current property of T
                // are kept.
                stillExists.Add(record.Key, false);
            }

            PropertyInfo[] props = typeof(T).GetProperties();
            List<ParamReference> unused;
            foreach (PropertyInfo prop in props)
            {
                if (ParameterMapping.TryGetValue(prop.Name, out unused))
                {
                    //exists
                    stillExists[prop.Name] = true;
                }
                else
                {
                    //doesn't exist
                    ParameterMapping.Add(prop.Name, new List<ParamReference>());
                }
            }

            // Removal happens in a separate pass because the mapping cannot change while it is
            // being enumerated.
            foreach (KeyValuePair<string, bool> record in stillExists)
            {
                if (record.Value == false)
                {
                    // Doesn't exist
                    ParameterMapping.Remove(record.Key);
                }
            }
        }

        /* Builds the ParameterUseTable, so that GetRuntimeGraph is generally
         * faster. Both because reflection will only be done once, and also
         * because the parameter table is built per-node rather than per-param.
         */
        public void PrepareForUse()
        {
            // Rebuilt from scratch, so this must be called again after the timeline or mappings
            // change.
            ParameterUseTable = new Dictionary<int, List<Action<T, TimelineNode>>>();

            // PropertyInfos for the dynamic parameter class.
            // (Contains string names representing the delegates for the
            // DynamicParameterStruct to assign a value to.)
            PropertyInfo[] dynamicProps = typeof(T).GetProperties();

            // Two nodes sharing an ID make the Add below throw ArgumentException.
            for (int iNode = 0; iNode < Timeline.Count; iNode++)
            {
                TimelineNode node = Timeline[iNode];
                List<Action<T, TimelineNode>> dlgList = new List<Action<T, TimelineNode>>();

                //contains string names representing node fields
                PropertyInfo[] nodeProps = node.GetType().GetProperties();
                foreach (PropertyInfo nodeProp in nodeProps)
                {
                    foreach (PropertyInfo dynamicProp in dynamicProps)
                    {
                        // Reset per node property and per T property so each setter closes over
                        // the right pair.
                        Action<T, TimelineNode> dlg = null;

                        // Copy by value
                        PropertyInfo dynamicProp_c = dynamicProp;

                        // Use a primitive (enum excepted) or a string 
                        Debug.Assert(nodeProp.PropertyType.IsValueType || nodeProp.PropertyType == typeof(string));

                        // See if it needs a param and put the code there, in the list
                        List<ParamReference> refs = ParameterMapping[dynamicProp.Name];
                        foreach (ParamReference reference in refs)
                        {
                            if (reference.NodeID == node.ID &&
                                reference.Parameter == nodeProp.Name)
                            {
                                // Reference fields are value types, so duplicate references add
                                // the same setter several times; it runs once per duplicate.
                                if (dlg == null)
                                    dlg = (dvals, nodeCopy) =>
                                    {
                                        // Sets the node property from T's property by reflection;
                                        // the types must be assignable or SetValue throws at
                                        // runtime.
                                        nodeProp.SetValue(nodeCopy,
                                            dynamicProp_c.GetValue(dvals, null), null);
                                    };
                                dlgList.Add(dlg);
                            }
                        }
                    }
                }

                ParameterUseTable.Add(node.ID, dlgList);
            }
        }

        /* Using a specific parameter value set from T,
         *  converts the timeline to a InteractionSequenceRuntime
         */
        public InteractionSequenceRuntime GetRuntimeGraph(T parameterValues)
        {
            // Without PrepareForUse the table lookup below would throw.
            Debug.Assert(ParameterUseTable != null, "This graph needs to be prepared first by calling PrepareForUse()");

            var timelineRT = new List<TimelineNode>(Timeline.Count);
            foreach (TimelineNode node0 in Timeline)
            {
                // Each node is shallow-cloned, so setting parameters never touches the edited
                // timeline.
                var node = node0.Clone();
                // A node added after PrepareForUse throws KeyNotFoundException here.
                List<Action<T, TimelineNode>> dlgList = ParameterUseTable[node0.ID];
                if (dlgList != null)
                {
                    foreach (Action<T, TimelineNode> dlg in dlgList)
                    {
                        dlg(parameterValues, node);
                    }
                }
                timelineRT.Add(node);
            }

            // Frame count is always passed as 0 here.
            return new InteractionSequenceRuntime(timelineRT, 0);
        }

        public Type GetPropertyType(string propertyName)
        {
            PropertyInfo prop = typeof(T).GetProperty(propertyName);
            if (prop != null)
                return prop.PropertyType;
            else
                return null;
        }

        public List<string> GetPropertiesOfType(Type type)
        {
            List<string> names = new List<string>();
            foreach (string key in ParameterMapping.Keys)
            {
                // Compares exact types, so a derived or nullable type does not match.
                if (GetPropertyType(key) == type)
                    names.Add(key);
            }

            return names;
        }

        public void AddParamReference(string paramName, TimelineNode timelineNode, string fieldName)
        {
            // A node field links to at most one parameter: any earlier link is removed first.
            RemoveParamReference(timelineNode, fieldName);
            // An unknown parameter name only unlinks the field and adds nothing.
            if (ParameterMapping.ContainsKey(paramName))
            {
                ParameterMapping[paramName].Add(new ParamReference()
                    {
                        NodeID = timelineNode.ID,
                        Parameter = fieldName
                    });
            }
        }

        public void RemoveParamReference(TimelineNode timelineNode, string fieldName)
        {
            foreach (string key in ParameterMapping.Keys)
            {
                // Matches by value on both NodeID and Parameter, through struct equality.
                int index = ParameterMapping[key].IndexOf(new ParamReference()
                    {
                        NodeID = timelineNode.ID,
                        Parameter = fieldName
                    });
                // Removes only the first match in each list; duplicates beyond it stay.
                if (index >= 0) ParameterMapping[key].RemoveAt(index);
            }
        }

        public ParamReference? GetParameterReference(TimelineNode timelineNode, string fieldName)
        {
            foreach (string key in ParameterMapping.Keys)
            {
                int index = ParameterMapping[key].IndexOf(new ParamReference()
                    {
                        NodeID = timelineNode.ID,
                        Parameter = fieldName
                    });
                // Returns the first match, in the dictionary's enumeration order.
                if (index >= 0) return ParameterMapping[key][index];
            }
            return null;
        }

        public string GetParameterReferenceKey(TimelineNode timelineNode, string fieldName)
        {
            foreach (string key in ParameterMapping.Keys)
            {
                int index = ParameterMapping[key].IndexOf(new ParamReference()
                    {
                        NodeID = timelineNode.ID,
                        Parameter = fieldName
                    });
                if (index >= 0) return key;
            }
            return null;
        }

        public string ToStringEx()
        {
            string str = string.Format("InteractionSequence({0})", Name);
            for (int i = 0; i < Timeline.Count; i++)
            {
                TimelineNode node = Timeline[i];
                // Keeps the last dotted segment, so namespace-qualified type names print as the
                // short class name.
                string[] typeSplit = node.GetType().ToString().Split('.');
                str += string.Format("\n  [{0}]: {1} -- Frame:{2}, Duration{3}",
                    i, typeSplit[typeSplit.Length - 1], node.Frame, node.Duration);
            }
            return str;
        }
    }

    // A collection of nodes with a frame count
    // It is used to queue up a sequence that will play back by updating current frame
    public class InteractionSequenceRuntime
    {
        int _frameCount;
        public int FrameCount
        {
            get { return _frameCount; }
            private set { _frameCount = value; }
        }

        List<TimelineNode> _timeline;
        public List<TimelineNode> Timeline
        {
            get { return _timeline; }
            private set { _timeline = value; }
        }

        /// <summary>
        /// The list is stored as passed, not copied, so changes made to it afterwards show through.
        /// </summary>
        public InteractionSequenceRuntime(List<TimelineNode> timeline, int frameCount)
        {
            FrameCount = frameCount;
            Timeline = timeline;
        }
    }
}
