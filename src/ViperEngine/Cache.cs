using System;
using System.Collections.Generic;

namespace ViperEngine
{
	/// <summary>
	/// The state of one running instance of a compiled graph: the buffers of its cache nodes, by cache id.
	/// </summary>
	public class InstanceState
	{
		public Dictionary<int, object> CacheBuffers { get; private set; }

		public InstanceState()
		{
			CacheBuffers = new Dictionary<int, object>();
		}
	}

	/// <summary>
	/// A value kept between runs of a graph, with the function that computes it.
	/// </summary>
	public class Cache<T>
	{
		public Cache(Func<T> function)
		{
			Function = function;
			Value = function();
		}

		public Func<T> Function { get; private set; }
		public T Value { get; set; }
	}

	public static class CacheOps
	{
		/// <summary>
		/// The node's cache in this instance, made with the function's value the first time.
		/// </summary>
		public static Cache<T> CreateStaticCache<T>(InstanceState state, int cacheId, Func<T> function)
		{
			object buffer;
			if (!state.CacheBuffers.TryGetValue(cacheId, out buffer))
				state.CacheBuffers[cacheId] = buffer = new Cache<T>(function);
			return (Cache<T>)buffer;
		}

		/// <summary>
		/// Computes the cache's value again.
		/// </summary>
		public static Cache<T> ForceUpdateCache<T>(Cache<T> cache)
		{
			cache.Value = cache.Function();
			return cache;
		}

		public static T CachedValue<T>(Cache<T> cache, T defaultValue)
		{
			return cache == null ? defaultValue : cache.Value;
		}
	}
}
