using UnityEngine;
using Newtonsoft.Json;

namespace ValvaLor
{
	/// <summary>
	/// Valid location data.
	/// </summary>
	public class Location3D
	{
		/// <summary>
		/// Backing store for the specified position in 3D space.
		/// </summary>
		[JsonProperty] private float[] _Position = new float[3];

		/// <summary>
		/// Backing store for the specified forward-facing orientation in 3D space.
		/// </summary>
		[JsonProperty] private float[] _Orientation = new float[4];

		/// <summary>
		/// Private constructor. This is used for allowing type conversions easier.
		/// </summary>
		/// <error>A location cannot be constructed without a position and an orientation.</error>
		private Location3D() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="Location3D"/> class
		/// </summary>
		/// <param name="position">The initial position to set the location to.</param>
		/// <param name="orientation">The forward-facing orientation to set the location to.</param>
		public Location3D(Vector3 position, Quaternion orientation)
		{
			// The public properties are JsonIgnore'd, so only the two float arrays are serialized,
			// as plain number lists.
			Position = position;
			Orientation = orientation;
		}

		/// <summary>
		/// Gets or sets the location's position in 3D space.
		/// </summary>
		[JsonIgnore]
		public Vector3 Position
		{
			get
			{
				// The backing array must hold at least three entries. A shorter deserialized array
				// throws here.
				return new Vector3(_Position[0], _Position[1], _Position[2]);
			}
			set
			{
				_Position[0] = value[0];
				_Position[1] = value[1];
				_Position[2] = value[2];
			}
		}

		/// <summary>
		/// Gets or sets the location's forward-facing orientation in 3D space.
		/// </summary>
		[JsonIgnore]
		public Quaternion Orientation
		{
			get
			{
				// The order is x, y, z, w, matching the Quaternion indexer, where index 3 is w.
				// The array must hold four entries.
				return new Quaternion(_Orientation[0], _Orientation[1], _Orientation[2], _Orientation[3]);
			}
			set
			{
				_Orientation[0] = value[0];
				_Orientation[1] = value[1];
				_Orientation[2] = value[2];
				_Orientation[3] = value[3];
			}
		}
	}
}
