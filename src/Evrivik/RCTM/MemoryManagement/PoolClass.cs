/*
 * Abstract object pool in which subclasses supply the create, recycle and release hooks. The pool
 * records every created object in creation order and keeps a separate list of free ones. Objects
 * are handed out by InstantiateOrReuse (most recently recycled first) or by Aquire at a fixed
 * index, they return through Recycle, and ReleaseAll tears down everything. Indices into the
 * creation list stay stable until ReleaseAll, and Aquire and GetObjectById depend on that.
 */
using System.Collections.Generic;
using Evrivik.RCTM.Debugging;

namespace Evrivik.RCTM.MemoryManagement
{
	/// <summary>
	/// Pool class.
	/// ONLY work with reference types.
	/// </summary>
	public abstract class Pool<T> where T : class
	{
		/// <summary>
		/// Every instance the pool has created, indexed by creation order.
		/// </summary>
		private readonly List<T> objects = new List<T>();
		/// <summary>
		/// The subset of objects that are currently free, used as a stack from its end.
		/// </summary>
		private readonly List<T> available = new List<T>();

		protected abstract T InstantiateOne();
		protected abstract void RecycleOne( T item );
		protected abstract void ReleaseOne( T item );

		protected int ObjectsCount { get { return this.objects.Count; } }

		public void EnsureSize( int count )
		{
			// New items are created and immediately recycled, so they start out available. For
			// example, a pool holding 2 objects asked for 5 creates three more.
			while (count > this.objects.Count)
			{
				var item = this.InstantiateOne();
				this.objects.Add( item );
				this.Recycle( item );
			}
		}

		public T InstantiateOrReuse()
		{
			// With no free object, a new one is created, tracked and returned without passing
			// through RecycleOne.
			if (this.available.Count == 0) {

				var item = this.InstantiateOne();
				this.objects.Add( item );
				return item;

			}

			int index = this.available.Count - 1;
			T itemToReturn = this.available[index];
			this.available.RemoveAt( index );

			return itemToReturn;
		}


		public T Aquire( int index )
		{
			// Grows the pool so the index exists, then succeeds only if that exact object is
			// currently free; otherwise it logs an error and returns null.
			this.EnsureSize( index+1 );

			int foundObjectIndex = this.available.IndexOf( this.objects[index] );
			if ( foundObjectIndex != -1 )
			{
				this.available.RemoveAt( foundObjectIndex );

				return this.objects[ index ];
			} else {
				DebugTools.LogError( "Can't aquire object with index {0} because it's already occupied", index );
				return null;
			}
		}

		public void Recycle(T item)
		{
			bool logError = true;
			// An item that is already free is reported. RecycleOne still runs on it, but it is not
			// added a second time, so the free list holds no duplicates.
			if( this.available.IndexOf( item ) != -1 )
			{
				logError = false;
				DebugTools.LogError( "item {0} is already in the list of available pooled items! Did you call recylce twice?", item.ToString() );
			}

			this.RecycleOne( item );

			if (logError)
			{
				this.available.Add( item );
			}
		}

		/// <summary>
		/// Releases all.
		/// Really just a permanently way of clearing out the list.
		/// Physics objects like scripts and rigidbodies will need to be manually managed.
		/// </summary>
		public void ReleaseAll()
		{

			// Each object, including any still in use, gets RecycleOne before ReleaseOne.
			for (int i = 0; i < this.objects.Count; i++)
			{

				this.RecycleOne( this.objects[ i ] );
				this.ReleaseOne( this.objects[ i ] );
			}

			this.available.Clear();
			this.objects.Clear();
		}

		public T GetObjectById( int itemId )
		{
			// itemId is a creation index; a value out of range throws ArgumentOutOfRangeException
			// from the list.
			return this.objects[ itemId ];
		}
	}
}
