/*
 * Keeps a set of listener objects in which each appears once; adding and removing take the same
 * lock, so threads can change the set at the same time.
 */
using System;
using System.Collections.Generic;
namespace LORROLIO.Services
{
	public class MulticastListener
	{
		protected List<object> _listeners; //we will invoke methods in this object - we can have several listeners
		//lock object for managing operations on _listeners
		private object _syncRoot;
		public MulticastListener()
		{
			_listeners = new List<object>(); //initializing _listeners list
			_syncRoot = new object();
		}
		//this is method for adding listeners
		public void addListener(object listener)
		{
			lock (_syncRoot)
			{
				if (!_listeners.Contains(listener))
					_listeners.Add(listener);
			}
		}
		public void removeListener(object listener)
		{
			lock (_syncRoot)
			{
				// Removing a listener that is absent does nothing.
				if (_listeners.Contains(listener))
					_listeners.Remove(listener);
			}
		}
	}
}
