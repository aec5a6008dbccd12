/*
 * Hands out reusable T instances from a stack capped at MaxSize: TryGetNew pops one or fails when
 * empty, and Trash pushes one back unless the stack is full.
 */
using System.Collections.Generic;

namespace Dalnorex.Core{
	/// <summary> Generic object pool </summary>
	public class ObjectPool<T> where T : new(){
		private const int DefaultPoolSize = 32;
		private Stack<T> Objects;
		
		public int MaxSize { get; private set; }
		
		public ObjectPool() : this(DefaultPoolSize){}
		
		public ObjectPool(int size){
			MaxSize = size;
			Objects = new Stack<T>(size);
			Populate();
		}
		
		/// <summary>
		/// Built from items, the pool starts full at items.Count and is not populated.
		/// </summary>
		public ObjectPool(IList<T> items){
			Objects = new Stack<T>(items);
			MaxSize = items.Count;
		}

		public bool TryGetNew(out T obj){
			if(Objects.Count > 0){
				obj = Objects.Pop();
				return true;
			}
			obj = default(T);
			return false;
		}

		public bool Trash(T obj){
			if(Objects.Count == MaxSize){
				return false;
			}
			Objects.Push(obj);
			return true;
		}

		void Populate(){
			for(int i = Objects.Count; i < MaxSize; i++)
				Objects.Push(default(T) != null ? default(T) : new T());
		}
	}
}
