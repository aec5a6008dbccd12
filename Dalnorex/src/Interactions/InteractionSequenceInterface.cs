/*
 * Declares an interaction sequence: a named list of TimelineNode items, with parameter-mapping
 * reset and update, preparation for use, property lookup by name or type, and parameter references
 * keyed by node and field.
 */
using System;
using System.Collections.Generic;

namespace Dalnorex.Interactions
{
	public interface InteractionSequenceInterface
	{
	    void ResetParameterMapping();
		void UpdateParameterMapping();

		void PrepareForUse();

	    List<string> GetPropertiesOfType(Type type);
	    Type GetPropertyType(string propertyName);

	    void AddParamReference(string paramName, TimelineNode timelineNode, string fieldName);
	    void RemoveParamReference(TimelineNode timelineNode, string fieldName);
	    ParamReference? GetParameterReference(TimelineNode timelineNode, string fieldName);
	    string GetParameterReferenceKey(TimelineNode timelineNode, string fieldName);

	    List<TimelineNode> Timeline { get; set; }
	    string Name { get; set; }

	    string ToStringEx();
	}
}
