/*
 * Extension methods that read XML attributes and child-element text, matching names without regard
 * to case and falling back to caller-supplied defaults. Element readers find a child with FindNode
 * and pass it, possibly null, to a matching ...From method. That method converts the child's inner
 * text, or returns the fallback for a null node. Numbers are parsed with the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using UnityEngine;

public static class XmlNodeExtension
{
	/// <summary>
	/// Returns the first direct child whose element name equals name ignoring case, or notFound
	/// (null by default) when none does.
	/// </summary>
	public static XmlNode FindNode( this XmlNode node, string name, XmlNode notFound = null )
	{
		foreach( XmlNode child in node ) {
			if( child.Name.ToLower() == name.ToLower() )
				return child;
		}
		return notFound;
	}
	/// <summary>
	/// Collects every direct child that matches by element name, id attribute or tag attribute,
	/// each ignoring case; the continue statements add a child at most once even when it matches on
	/// several.
	/// </summary>
	public static List<XmlNode> FindNodes( this XmlNode node, String name )
	{
		List<XmlNode> nodes = new List<XmlNode>();
		foreach( XmlNode child in node ) {
			// match on name
			if(child.Name.ToLower() == name.ToLower()) {
				nodes.Add(child);
				continue;
			}
			// match on id
			var nodeId = child.GetAttribute("id",string.Empty);
			if(nodeId != null && nodeId.ToLower() == name.ToLower()) {
				nodes.Add(child);
				continue;
			}
			// match on tag
			var tag = child.GetAttribute("tag",string.Empty);
			if(tag != null && tag.ToLower() == name.ToLower()) {
				nodes.Add(child);
				continue;
			}
		}
		return nodes;
	}

	/// <summary>
	/// Returns the value of the attribute whose name matches ignoring case; a null node, a node
	/// without attributes or no match all give notFound.
	/// </summary>
	public static string GetAttribute(this XmlNode xmlNode, String name, string notFound="")
	{
		if(xmlNode != null && xmlNode.Attributes != null) {
			foreach( XmlAttribute attr in xmlNode.Attributes ) {
				if( attr.Name.ToLower() == name.ToLower() )
					return attr.Value;
			}
		}
		return notFound;
	}
	public static int GetIntAttribute(this XmlNode xmlNode, String name, int notFound=0)
	{
		if(xmlNode != null && xmlNode.Attributes != null) {
			foreach( XmlAttribute attr in xmlNode.Attributes ) {
				if( attr.Name.ToLower() == name.ToLower() ) {
					int number;
					// The first attribute with the name decides: if its value fails to parse, for
					// example "1.5", notFound is returned and later attributes are not searched.
					if(int.TryParse(attr.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
						return number;
					return notFound;
				}
			}
		}
		return notFound;
	}

	public static float GetFloatAttribute(this XmlNode xmlNode, String name, float notFound=float.NaN)
	{
		if(xmlNode != null && xmlNode.Attributes != null) {
			foreach( XmlAttribute attr in xmlNode.Attributes ) {
				if( attr.Name.ToLower() == name.ToLower() ) {
					float number;
					if(float.TryParse(attr.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
						return number;
					return notFound;
				}
			}
		}
		return notFound;
	}

	public static string GetString( this XmlNode node, String name, string notFound=null)
	{
		return FindNode(node, name).GetStringFrom(notFound);
	}
	public static string GetStringFrom( this XmlNode node, string notFound=null)
	{
		  return node != null ? node.InnerText : notFound;
	}

	public static bool GetBool( this XmlNode node, String name, bool notFound=false)
	{
		return FindNode(node, name).GetBoolFrom(notFound);
	}

	public static bool GetBoolFrom( this XmlNode node, bool notFound=false)
	{
		// Only the text "true" in any casing counts as true; "1", "yes" or " true" with a leading
		// space all yield false.
		return node == null ? notFound : node.InnerText.ToLower()=="true";
	}

	public static float GetFloat( this XmlNode node, String name, float notFound=float.NaN )
	{
		return FindNode(node, name).GetFloatFrom(notFound);
	}

	public static float GetFloatFrom( this XmlNode node, float notFound = float.NaN )
	{
		var result = notFound;
		// A failed TryParse overwrites result with 0, so it is reset here; text "abc" therefore
		// returns NaN by default instead of 0.
		if(node != null && !float.TryParse(node.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
			result = notFound;
		return result;
	}

	public static int GetInt( this XmlNode node, String name, int notFound=0 )
	{
		return FindNode(node, name).GetIntFrom(notFound);
	}
	
	public static int GetIntFrom( this XmlNode node, int notFound = 0 )
	{
		var result = notFound;
		if(node != null && !int.TryParse(node.InnerText, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
			result = notFound;
		return result;
	}

	public static Vector2 GetVector2(this XmlNode node, String name, Vector2 notFound=default(Vector2)) {
		return FindNode(node,name).GetVector2From(notFound);
	}
	public static Vector2 GetVector2From(this XmlNode node, Vector2 notFound=default(Vector2))
	{
		var result = notFound;
		// When the node exists, its text is handed to the FromString extension called on the
		// fallback value, and that call's return is the result.
		if(node != null)
			result = result.FromString(node.InnerText);
		return result;
	}

	public static Rect GetRect(this XmlNode node, String name, Rect notFound=default(Rect)) {
		return FindNode(node,name).GetRectFrom(notFound);
	}
	
	public static Rect GetRectFrom(this XmlNode node, Rect notFound=default(Rect))
	{
		var result = notFound;
		if(node != null)
			result = result.FromString(node.InnerText);
		return result;
	}
}
