/*
 * Extension helpers for positional lookup into dictionaries by Keys order, Vector2/Vector3
 * conversion, a date check, null-guarded delegate calls, and string parsing into T. Enums are
 * parsed with Enum.Parse and every other type with its TypeDescriptor converter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using UnityEngine;

namespace Briralix
{
	public static class AdvancedMethods
	{
	    public static KeyValuePair<TKey, TValue> ElementAt<TKey, TValue>(this IDictionary<TKey, TValue> dict, int id)
	    {
			List<TKey> keys = dict.Keys.ToList();
			// Pairs are scanned for the key at position id in Keys order. With keys a, b, c and id
			// 1 it returns the pair for b, and an id outside the range throws from the list index.
			return dict.FirstOrDefault(i => i.Key.Equals(keys[id]));
	    }
	   
	    public static int IndexOf<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key)
	    {
	        // Returns -1 when the key is absent.
	        return dict.Keys.ToList().IndexOf(key);
	    }

		public static Vector2 ToVector2(this Vector3 vector)
		{
			return new Vector2(vector.x, vector.y);
		}
		
		public static Vector3 ToVector3(this Vector2 vector)
		{
			return new Vector3(vector.x, vector.y);
		}

		public static bool IsTomorrow(this DateTime date)
		{
			// Today plus 24 hours is midnight at the start of tomorrow, so any later moment also
			// gives true.
			return (date - DateTime.Today.AddHours(24)).TotalSeconds >= 0;
		}

		public class MonoPInvokeCallbackAttribute : Attribute
		{
			private Type type;
			public MonoPInvokeCallbackAttribute(Type t) { type = t; }
		}
		 
		// safe invoke
		public static void SafeInvoke(this Action action)
		{
			if(action != null)
				action();
		}
		
		public static void SafeInvoke<T>(this Action<T> action, T par)
		{
			if(action != null)
				action(par);
		}
		
		public static void SafeInvoke<T1,T2>(this Action<T1,T2> action, T1 par1, T2 par2)
		{
			if(action != null)
				action(par1, par2);
		}

		public static void SafeInvoke<T1, T2, T3>(this Action<T1, T2, T3> action, T1 par1, T2 par2, T3 par3)
		{
			if (action != null)
				action(par1, par2, par3);
		}
		
		public static void SafeInvoke<T1,T2,T3,T4>(this Action<T1,T2,T3,T4> action, T1 par1, T2 par2, T3 par3, T4 par4)
		{
			if(action != null)
				action(par1, par2, par3, par4);
		}
		
		// convert value
		
		/// Default System.Convert doesn't handle enums, so we do.
		public static bool TryConvert<T>(this string input, out T value) 
        {
			if(typeof(T).IsEnum)
			{
				value = default(T);
				try {
					// Enum.Parse takes member names or numeric strings; on failure the exception
					// is logged and false is returned with value at default.
					value = (T)Enum.Parse(typeof(T), input);
					return true;
				} catch(Exception ex) {
					DebugManager.LogException(ex);
				}
				return false;
			}
			else
			{
				return TryConvertType(input, out value);
			}
        }
		
		/// Attempts to convert entered string to T, using TypeConverter, returns false if couldn't convert.
        private static bool TryConvertType<T>(this string input, out T value) 
        {
            bool success = false;
            value = default(T);
            try 
            {
				var convertor = TypeDescriptor.GetConverter(typeof(T));
                if (convertor.IsValid(input)) 
                {
                    // With the invariant culture, "1.5" parses as one and a half whatever the
                    // device locale.
                    value = (T)convertor.ConvertFromInvariantString(input);
                    success = true;
                }
            } 
            catch (NotSupportedException ex) 
            {
                // Only NotSupportedException is caught here; other converter exceptions reach the
                // caller.
                DebugManager.LogException(ex);
            }
            return success;
        }
	}
}
