/*
 * Masks data by XOR with a key built only from the input's length, so running GoToWork again on a
 * same-length result restores the input. The object overload serializes with BinaryFormatter and
 * then masks the bytes. The generic overload unmasks bytes and then deserializes them, which
 * reverses the object overload.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

public static class CryptKeeper
{
	#region main methods (used in project)
	public static byte[] GoToWork(object job)
	{
		byte[] objForJob = ObjectToByteArray(job);
		return GoToWork(objForJob);
	}

	public static T GoToWork<T>(byte[] job)
	{
		byte[] tempResult = GoToWork(job);
		T obj = ByteArrayToObject<T>(tempResult);
		return obj;
	}

	public static byte[] GoToWork(byte[] job)
	{
		// The output has the same length as the input, which is why the reverse call rebuilds the
		// same key.
		byte[] done = new byte[job.Length];
		int[] key = GetHomeKey(job.Length);

		int keyLength = key.Length;

		for (int i = 0; i < job.Length; i++)
		{
			// When the input is longer than the key, the key repeats from its start.
			done[i] = ((byte) (job[i] ^ key[i % keyLength]));
		}

		return done;
	}

	public static string GoToWork(string job)
	{
		int[] key = GetHomeKey(job.Length);
		int keyLength = key.Length;
		char[] done = new char[job.Length];

		for (int i = 0; i < job.Length; i++)
		{
			// Every key value is between 1 and 127, so only the low seven bits of each char
			// change.
			done[i] = ((char) (job[i] ^ key[i % keyLength]));
		}

		string finalResult = new string(done);

		return finalResult;
	}
	#endregion

	#region Private methods

	/// <summary>
	/// Pairs of the length's decimal digits are taken every third position, and each value is
	/// multiplied by the previous key. For length 5, "5" gives the pair "50", so the keys are 50,
	/// then 50*50 % 128 = 68, then 68*50 % 128 = 72. A pass adds one value per pair, so a
	/// seven-digit length adds three per pass and ends with 33 values.
	/// </summary>
	private static int[] GetHomeKey(int length, int keyLength = 32)
	{
		List<int> homeKeys = new List<int>();
		string pos = length.ToString();

		int val = 0;

		int prevKey = 0;
		int maxVal = 128;

		while (homeKeys.Count < keyLength)
		{
			for (int i = 0; i < pos.Length; i += 3)
			{
				string num = string.Format("{0}{1}", pos[i], i + 1 < pos.Length ? pos[i + 1] : '0');
				if (int.TryParse(num, out val))
				{
					prevKey = homeKeys.Count > 0 ? homeKeys[homeKeys.Count - 1] : 1;
					if (prevKey == 0)
						prevKey = 1;

					val = (val * prevKey) % maxVal;
					// A zero is replaced by 1 so that no key value leaves a byte unchanged and
					// later products cannot all collapse to zero.
					if (val == 0)
						val = 1;
					homeKeys.Add(val);
				}
			}
		}

		return homeKeys.ToArray();
	}

	public static byte[] ObjectToByteArray(object obj)
	{
		if (obj == null)
			return null;

		// A byte array is returned as it is, not serialized.
		if (obj.GetType() == typeof(byte[]))
			return (byte[])obj;

		BinaryFormatter bf = new BinaryFormatter();
		MemoryStream ms = new MemoryStream();
		bf.Serialize(ms, obj);
		byte[] buffer = ms.ToArray();
		ms.Close();

		return buffer;
	}

    ///<summary>
    /// Convert a byte array to an Object
    ///</summary>
    public static T ByteArrayToObject<T>(byte[] arrBytes)
    {
        var memStream = new MemoryStream();
        var binForm = new BinaryFormatter();
        memStream.Write(arrBytes, 0, arrBytes.Length);
        // The stream is rewound after writing, so Deserialize reads from the first byte.
        memStream.Seek(0, SeekOrigin.Begin);
        var obj = (T)binForm.Deserialize(memStream);
        
        return obj;
    }
	#endregion
}
