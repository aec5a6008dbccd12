using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Dalnorex.Core{
	/// <summary>
	/// Quick sorting priority queue, mostly used for event ordering.
	/// </summary>
	public class PriorityQueue<T> where T : struct, IComparable<T>{
		/// <summary>
		/// Total capacity of the queue.
		/// </summary>
		public readonly int Capacity;

		/// <summary>
		/// Pivot indexes of IQS
		/// </summary>
		private List<int> Pivots;

		/// <summary>The data. (circular buffer)</summary>
		/// <see cref="Capacity"/>
		private T[] Data;

		/// <summary>The random number generator.</summary>
		/// <see cref="Partition(int, int)"/>
		private Random RNG;
		
		/// <summary> Count of valid entries </summary>
		public int Count { get; private set; }
		
		/// <summary> Are any valid entries? </summary>
		/// <returns><c>true</c>, if empty was ised, <c>false</c> otherwise.</returns>
		public bool Empty{
			get{ return Count == 0; }
		}
		
		int Front = 0;

		/// <summary> Create queue </summary>
		/// <param name="capacity"> Total capacity of queue </param>
		/// <param name="seed"> Random seed of -1 for random seed </param>
		public PriorityQueue(int capacity, int seed = -1){
			Capacity = capacity;
			Data = new T[capacity];
			Pivots = new List<int>();
			// Passing a fixed seed makes the pivot choices, and so the internal layout, repeatable
			// between runs.
			RNG = seed == -1 ? new Random() : new Random(seed);
			// Pivots is a stack of region boundaries; the bottom marker is the start of the first
			// region.
			Pivots.Add(0); // first region marker
		}

		/// <summary>
		/// Partition the region around a randomly chosen pivot.
		/// </summary>
		/// <returns>The new pivot index. </returns>
		/// <param name="min">Min.</param>
		/// <param name="max">Max.</param>
		int Partition(int min, int max){
			// The pivot is picked from min up to but excluding max. Indices may run past Capacity
			// and are wrapped with modulo on every access.
			int pivotIndex = RNG.Next(min, max);

			// The pivot is moved to the region start first, which is where the final swap below
			// expects it.
			var pivotValue = Data[pivotIndex % Data.Length];
			Data[pivotIndex % Data.Length] = Data[min % Data.Length];
			Data[min % Data.Length] = pivotValue;

			var south = min;
			var north = max - 1;
			
			while (south < north) {
				while (south < max && Data[south % Data.Length].CompareTo(pivotValue) <= 0) 
					south++;
				while (north >= min && Data[north % Data.Length].CompareTo(pivotValue) > 0) 
					north--;
				if (south < north) 
				{
					// Do the swap inline since we don't have a function for it
					var temp = Data[south % Data.Length];
					Data[south % Data.Length] = Data[north % Data.Length];
					Data[north % Data.Length] = temp;
				}
			}
			
			// Moves the entry at the split point to the region start and puts the pivot value at
			// the split point, so everything before north is no greater than the pivot.
			Data[min % Data.Length] = Data[north % Data.Length];
			Data[north % Data.Length] = pivotValue;
			
			return north;
		}

		/// <summary>
		/// Runs through the region, finding partition points and halving the regions
		/// until the first region has sorted and the global min value can be retrieved.
		/// </summary>
		/// <returns>Existing sorted minimum value</returns>
		T IncrementalQuickSort()
		{
			int index;
			// Keeps splitting the front region until the top boundary equals Front. At that point
			// the smallest entry sits at Front.
			while((index = Pivots.Last()) != Front)
			{
				// Get partition index
				int partitionIndex = Partition(Front, index);
				
				// Mark new spot establishes new partition
				Pivots.Add(partitionIndex);
			}

			// Minimum value now at Data[Front]
			return Data[Front % Data.Length];
		}

		/// <summary>
		/// Inserts item with respect to region barriers.
		/// </summary>
		/// <param name='item'>Item.</param>
		public void Insert(T item){
			// Count is raised before placement; the assert catches inserts past Capacity in debug
			// builds only.
			Count++;
			Debug.Assert(Count <= Capacity);

			// Find region for item
			int i = 0;
			while (true)
			{
				// Move first entry out of region
				// The last region's end is a free slot, so only a pivot moves up into its region.
				var regionHead = (Pivots[i]++ % Data.Length);
				if (i > 0) Data[Pivots[i] % Data.Length] = Data[regionHead];
				
				// If this is the last region, we've found the spot for item
				// If item belongs in the next region, place item here
				if (Pivots.Count == i + 1 || (Data[Pivots[i + 1] % Data.Length].CompareTo(item) <= 0))
				{
					Data[regionHead] = item;
					return;
				}
				// Else, move first entry of next region to end of this region
				else 
				{
					Data[regionHead] = Data[(Pivots[i + 1] + 1) % Data.Length];
					i++;
				}
			}
		}

		/// <summary> Peek minimum entry </summary>
		/// <returns> Minimum valid entry </returns>
		public T FindMin(){
			T value;
			if(!TryFindMin(out value)){
				throw new InvalidOperationException("Priority queue is empty");
			}
			return value;
		}

		public bool TryFindMin(out T value){
			if(Empty)
			{
				value = default(T);
				return false;
			}
			IncrementalQuickSort();
			value = Data[Front % Data.Length];
			return true;
		}

		/// <summary>
		/// Extracts minimum value of this kind
		/// </summary>
		/// <returns>The min.</returns>
		public T ExtractMin()
		{
			T value;
			if(!TryExtractMin(out value))
			{
				throw new InvalidOperationException("Priority queue is empty");
			}
			return value;
		}

		public bool TryExtractMin(out T value)
		{
			if(Empty)
			{
				value = default(T);
				return false;
			}

			// Count drops before sorting; the value removed is the one at Front, and Front then
			// moves past it.
			Count--;

			IncrementalQuickSort();
			
			// The top boundary is the one equal to Front, and it is no longer needed once that
			// slot is consumed.
			Pivots.RemoveAt(Pivots.Count - 1);
			value = Data[(Front++) % Data.Length];
			return true;
		}
	}
};
