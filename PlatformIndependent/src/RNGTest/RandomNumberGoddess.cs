/*
 * Provides three pseudo-random generators behind RNGoddess, which picks one by Algorithm and maps
 * its doubles onto float and integer ranges. RNG_MersenneTwister is MT19937: initialize fills 624
 * state words from a seed, reload regenerates the whole block, and rand tempers one word per call.
 * RNG_Steve1984 is a multiplicative congruential generator modulo 2^31 - 1, and Platform uses
 * System.Random.
 */
using System;
using UnityEngine;

namespace RNGTest
{
	//rework of Mersenne Twister RN algorithm

	public class RNG_MersenneTwister
	{
		/// <summary>
		/// N is the state size and M the twist offset of MT19937.
		/// </summary>
		private const uint N = 624;
		private const uint SAVE = N + 1; // save = N + 1 is an error code
		private const uint M = 397;

		private uint[] state;
		/// <summary>
		/// pNext indexes the next unused state word, and left counts how many remain before the
		/// next reload.
		/// </summary>
		private uint pNext;
		private uint left;
		
		public RNG_MersenneTwister()
		{
			state = new uint[N];
			seed(0);
		}
		
		public void seed(uint oneSeed)
		{
			initialize(oneSeed);
			reload();
		}
		
		public double rand()
		{
			if (left == 0)
			{
				reload();
			}
			--left;
			
			uint s1 = state[pNext++];
			s1 ^= (s1 >> 11);
			s1 ^= (s1 << 7) & 0x9d2c5680U;
			s1 ^= (s1 << 15) & 0xefc60000U;
			uint val = s1 ^ (s1 >> 18);
			
			// Scaling the tempered 32-bit word by 2^-32 gives a value in [0, 1).
			return((double)(val * (1.0 / 4294967296.0)));
		}
		
		private void initialize(uint seed)
		{
			this.state[0] = seed & 0xffffffffU;
			for (uint j = 1; j < N; j++)
			{
				uint part;
				part = this.state[j - 1];
				// This is the standard seeding recurrence. uint arithmetic already wraps modulo
				// 2^32, so the mask on the next line changes nothing.
				this.state[j] = (uint)(1812433253U * (part ^ (part >> 30)) + j);
				this.state[j] &= 0xffffffffU;
			}
		}
		
		private void reload()
		{
			uint i = 0;
			int k;
			// Three passes are needed because i + M runs past the end of the state. The first 227
			// words use i + M, the next 396 wrap to i + M - N, and the last word pairs with
			// state[0].
			for (k = (int)(N - M); k > 0; k--)
			{
				state[i] = twist(state[i + M], state[i], state[i + 1]);
				i++;
			}
			
			for (k = (int)(M); (k = k - 1) > 0; )
			{
				state[i] = twist(state[i + M - N], state[i], state[i + 1]);
				i++;
			}
			state[i] = twist(state[i + M - N], state[i], state[0]);
			
			left = N;
			pNext = 0;
		}
		
		private uint hiBit(uint u) 
		{ 
			return u & 0x80000000U; 
		}
		
		private uint loBit(uint u) 
		{ 
			return u & 0x00000001U; 
		}
		
		private uint loBits(uint u) 
		{ 
			return u & 0x7fffffff;
		}
		
		private uint mixBits(uint u, uint v) 
		{ 
			return hiBit(u) | loBits(v);
		}
		
		private uint twist(uint m, uint s0, uint s1) 
		{ 
			// -(int)loBit(s1) is all ones when s1 is odd and zero otherwise, so the constant is
			// XORed in only for odd s1.
			return m ^ (mixBits(s0,s1) >> 1) ^ (uint)(-(int)(loBit(s1)) & 0x9908b0dfU);
		}
	}

	public class RNG_Steve1984
	{
		uint mySeed;
		
		public RNG_Steve1984()
		{
			seed(0);
		}
		
		public void seed(uint oneSeed)
		{
			// Zero is mapped to 1 because zero multiplied by 16807 would stay zero forever.
			mySeed = oneSeed == 0 ? (uint)1 : oneSeed;
		}
		
		public double rand()
		{
			// Widening to ulong keeps seed * 16807 from overflowing. The result stays between 1
			// and 2^31 - 2, so rand is strictly between 0 and 1; seed 1 gives 16807 / 2147483647.
			mySeed = (uint)(((ulong)mySeed * 16807UL) % 2147483647UL);
			return mySeed / 2147483647.0;
		}
	}
	
	public class RNGoddess
	{
		public enum Algorithm
		{
			Platform = 0,
			MersenneTwister,
			StevesRNG1984,
			Count
		};
		
		public Algorithm m_algorithm;
		
		private RNG_MersenneTwister m_mersenneTwister;
		private RNG_Steve1984 m_SteveRand1984;
		private System.Random m_platformRNG;
		
		public RNGoddess (Algorithm alg)
		{
			// Only the chosen algorithm's generator is created, so m_algorithm must not be changed
			// to another algorithm afterwards. With Count no case matches and rand returns 0.
			m_algorithm = alg;
			
			switch (m_algorithm)
			{
			case Algorithm.MersenneTwister:
				m_mersenneTwister = new RNG_MersenneTwister();
				break;
			case Algorithm.StevesRNG1984:
				m_SteveRand1984 = new RNG_Steve1984();
				break;
			case Algorithm.Platform:
				m_platformRNG = new System.Random();
				break;
			}
		}

		public float Value
		{
			get
			{
				return (float)rand();
			}
		}

		public void seed()
		{
			TimeSpan t = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			// Whole seconds since the Unix epoch, so two seedings within the same second repeat
			// the same sequence.
			uint secondsSinceEpoch = (uint)t.TotalSeconds;
			seed(secondsSinceEpoch);
		}
		
		public void seed(uint sd)
		{
			
			switch (m_algorithm)
			{
			case Algorithm.MersenneTwister:
				m_mersenneTwister.seed(sd);
				break;
			case Algorithm.StevesRNG1984:
				m_SteveRand1984.seed(sd);
				break;
			case Algorithm.Platform:
				// The uint is cast to int, so seeds above int.MaxValue become negative.
				m_platformRNG = new System.Random((int)sd);
				break;
			}
		}
		
		private double rand()
		{
			double rand = 0;
			switch (m_algorithm)
			{
			case Algorithm.MersenneTwister:
				rand = m_mersenneTwister.rand();
				break;
			case Algorithm.StevesRNG1984:
				rand = m_SteveRand1984.rand();
				break;
			case Algorithm.Platform:
				rand = m_platformRNG.NextDouble();
				break;
			}
			return rand;
		}
		
		public float Range(float min, float max)
		{
			return GenerateFloat(min, max);
		}
		
		public int Range(int min, int max)
		{
			return GenerateIntExclusive(min, max);
		}
		
		public int RangeInclusive(int min, int max)
		{
			return GenerateIntInclusive(min, max);
		}
		
		int GenerateIntExclusive(double min, double max)
		{
			// Shifts the window so that rounding gives min to max - 1. Range(0, 3) maps [0, 1)
			// onto [-0.4999, 2.4999), which rounds to 0, 1 or 2 over nearly equal widths.
			min -= 0.4999000132083893; // the range also has to be inverted.
			max -= 0.5001000165939331; // Found this by trial and error.
			
			return Mathf.RoundToInt((float)(min + (max - min) * rand()));
		}
		
		int GenerateIntInclusive(double min, double max)
		{
			min -= 0.4999000132083893; // the range also has to be inverted.
			// Widens the range by almost half a unit on each side so both ends can be reached;
			// RangeInclusive(0, 3) spans [-0.4999, 3.4999) and rounds to 0 through 3.
			max += 0.4999000132083893;

			return Mathf.RoundToInt((float)(min + (max - min) * rand()));
		}
		
		float GenerateFloat(float min, float max)
		{
			// Maps the generator's output linearly onto the span from min to max.
			return min + (max - min) * (float)rand();
		}
	}
}
