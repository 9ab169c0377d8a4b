/*
 * Keeps a one-column list of values of any type behind a non-generic base class; the element
 * methods edit the public List in place, and GetList turns its current contents into an IArray.
 */
using System.Collections.Generic;
using Autodesk.Sequences;

namespace Viper3dsMaxBridge
{
	// ========================================================================================
	// 1 COLUMN
	// ========================================================================================

	public abstract class BaseMAXScriptOneColList
	{
		protected BaseMAXScriptOneColList()
		{
		}
	}

	public class BaseMAXScriptOneColListTemplate<T> : BaseMAXScriptOneColList
	{
		public List<T> List = new List<T>();

		public BaseMAXScriptOneColListTemplate()
		{
		}

		public IArray<T> GetList()
		{
			return ImmutableArray.ToIArray(List);
		}

		public void RemoveElement(int index)
		{
			List.RemoveAt(index);
		}

		public void AddElement(T obj)
		{
			List.Add(obj);
		}

		/// <summary>
		/// beforeIndex may equal the count, which appends; past that List.Insert throws.
		/// </summary>
		public void InsertElement(T obj, int beforeIndex)
		{
			List.Insert(beforeIndex, obj);
		}

		public void Clear()
		{
			List.Clear();
		}
	}
}
