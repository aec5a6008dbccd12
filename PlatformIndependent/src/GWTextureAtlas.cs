/*
 * Parses a TextureAtlas XML document into a list of SubTexture entries, each with its rectangle,
 * optional trim frame, rotation flag and the atlas scale. FindEntry looks entries up by name, and
 * each Entry reports its size divided by that scale. ReadFromXMLTextThreaded hands the text to a
 * threaded job and runs a coroutine on GWTextureManager that waits until the job reports done.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using Port;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Atlas of textures
/// </summary>
public class GWTextureAtlas
{

	public List<Entry> Entries;
	public float Scale = 1f;

	/// <summary>
	/// Threaded call to GWTextureManager.StartCoroutine(ReadFromXMLTextAsync(xmlText))
	/// </summary>
	/// <param name="xmlText"></param>
	/// <returns></returns>
	public Coroutine ReadFromXMLTextThreaded(string xmlText)
	{
		return GWTextureManager.Inst.StartCoroutine(ReadFromXMLTextAsync(xmlText));
	}

	System.Collections.IEnumerator ReadFromXMLTextAsync(string xmlText)
	{
		var xmlJob = GWTextureAtlasReadXMLThreadedJob.ReadFromXMLText(this, xmlText);
		// Checks once per frame; a null job ends the coroutine at once.
		while (xmlJob != null && xmlJob.IsDone == false)
			yield return null;
	}

	/// <summary>
	/// Read an atlas from an xml string
	/// </summary>
	/// <param name="xmlText"></param>
	public void ReadFromXMLText(string xmlText)
	{
		// Each read replaces the list, so entries from an earlier read are dropped.
		Entries = new List<Entry>();
		var root = XmlNodeUtil.LoadMainNodeFromText(xmlText, "TextureAtlas" /*mainChildNode*/
													);
		var attributes = root.Attributes;
		if (attributes != null)
		{
			// A scale that fails to parse is reported and Scale keeps its previous value.
			try
			{
				var scaleNode = attributes.GetNamedItem("scale");
				if (scaleNode == null)
					Scale = 1f;
				else
					Scale = float.Parse(scaleNode.Value,
										CultureInfo.InvariantCulture.NumberFormat);
			}
			catch (Exception ex)
			{
				GoWUtilities.SendError(ex);
			}
		}

		// A scale of 0 or -2 becomes 1, so entries do not receive a zero or negative divisor from
		// this value.
		if (Scale <= 0f)
			Scale = 1f;

		var children = root.ChildNodes;
		for (var i = 0; i < children.Count; i++)
		{
			var child = children[i];
			// Children other than SubTexture are skipped.
			if (child.Name != "SubTexture")
				continue;

			Entry entry = new Entry();
			var childAttributes = child.Attributes;
			// A missing name, x, y, width or height makes GetNamedItem return null and .Value
			// throw; a malformed number throws too. Either way the error is reported, that entry
			// is left out and the loop goes on.
			try
			{
				entry.Name = childAttributes.GetNamedItem("name").Value;
				entry.X = float.Parse(childAttributes.GetNamedItem("x").Value,
										CultureInfo.InvariantCulture.NumberFormat);
				entry.Y = float.Parse(childAttributes.GetNamedItem("y").Value,
										CultureInfo.InvariantCulture.NumberFormat);
				entry.Width = float.Parse(childAttributes.GetNamedItem("width").Value,
										CultureInfo.InvariantCulture.NumberFormat);
				entry.Height = float.Parse(childAttributes.GetNamedItem("height").Value,
										CultureInfo.InvariantCulture.NumberFormat);

				// The frame attributes are optional and default to 0; the widget-fitting code in
				// this document reads a zero frame size as "use Width or Height".
				var frameXNode = childAttributes.GetNamedItem("frameX");
				if (frameXNode == null)
					entry.FrameX = 0;
				else
					entry.FrameX = float.Parse(frameXNode.Value,
										CultureInfo.InvariantCulture.NumberFormat);

				var frameYNode = childAttributes.GetNamedItem("frameY");
				if (frameYNode == null)
					entry.FrameY = 0f;
				else
					entry.FrameY = float.Parse(frameYNode.Value,
										CultureInfo.InvariantCulture.NumberFormat);

				var frameWidthNode = childAttributes.GetNamedItem("frameWidth");
				if (frameWidthNode == null)
					entry.FrameWidth = 0f;
				else
					entry.FrameWidth = float.Parse(frameWidthNode.Value,
										CultureInfo.InvariantCulture.NumberFormat);

				var frameHeightNode = childAttributes.GetNamedItem("frameHeight");
				if (frameHeightNode == null)
					entry.FrameHeight = 0f;
				else
					entry.FrameHeight = float.Parse(frameHeightNode.Value,
										CultureInfo.InvariantCulture.NumberFormat);

				var rotatedNode = childAttributes.GetNamedItem("rotated");
				if (rotatedNode == null)
					entry.Rotated = false;
				else
					entry.Rotated = bool.Parse(rotatedNode.Value);
				// Each entry copies the atlas scale so it can compute its scaled size on its own.
				entry.Scale = this.Scale;
				Entries.Add(entry);
			}
			catch (Exception ex)
			{
				GoWUtilities.SendError(ex);
			}
		}
	}

	/// <summary>
	/// Find an entry by name
	/// </summary>
	/// <param name="name"></param>
	/// <returns></returns>
	public Entry FindEntry(string name)
	{
		// A linear, exact, case-sensitive match: the first entry with that name wins, and null
		// comes back when none matches.
		for (var i = 0; i < Entries.Count; i++)
		{
			if (this.Entries[i].Name == name)
				return Entries[i];
		}

		return null;
	}

	/// <summary>
	/// Individual atlas entry
	/// </summary>
	public class Entry
	{
		public string Name { get; set; }
		public float X { get; set; }
		public float Y { get; set; }
		public float Width { get; set; }
		public float Height { get; set; }
		public float FrameX { get; set; }
		public float FrameY { get; set; }
		public float FrameWidth { get; set; }
		public float FrameHeight { get; set; }
		public bool Rotated { get; set; }
		public float Scale { get; set; }

		/// <summary>
		/// Guards entries built outside ReadFromXMLText, whose Scale may be 0.
		/// </summary>
		private float SafeScale
		{
			get
			{
				return Scale == 0f ? 1f : Scale;
			}
		}

		public float ScaledWidth
		{
			get
			{
				// For example, Width 200 with Scale 2 gives 100.
				return Width / SafeScale;
			}
		}
		public float ScaledHeight
		{
			get
			{
				return Height / SafeScale;
			}
		}
	}
}
