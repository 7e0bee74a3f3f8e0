/*
 * Each GetEnumerator call copies every item of the wrapped enumerable into a list up front and
 * disposes the source enumerator. Iteration then reads only that copy, so later changes to the
 * source do not affect it.
 */
using System;
using System.Collections;

namespace PellaLor.Enterprise.Tools
{
	public class IterIsolate : IEnumerable 
	{
		IEnumerable enumerable;
		
		public IterIsolate(IEnumerable enumerable)
		{
			this.enumerable = enumerable;
		}
		
		public IEnumerator GetEnumerator()
		{
			return new IterIsolateEnumerator(this.enumerable.GetEnumerator());
		}

		internal class IterIsolateEnumerator : IEnumerator
		{
			internal IterIsolateEnumerator(IEnumerator enumerator)
			{
				while (enumerator.MoveNext())
					this.items.Add(enumerator.Current);
				
				IDisposable d = enumerator as IDisposable;
				if (d != null)
					d.Dispose();
				
				this.currentItem = -1;
			}
			
			int currentItem;
			ArrayList items = new ArrayList();
			
			public void Reset()
			{
				this.currentItem = -1;
			}
			
			public bool MoveNext()
			{
				this.currentItem++;
				if (this.currentItem == this.items.Count)
					return false;

				return true;
			}
			
			public object Current
			{
				get
				{
					// Current is valid only after MoveNext has returned true; before that the
					// index is -1.
					return this.items[currentItem];
				}
			}
			
		}
	}
}
