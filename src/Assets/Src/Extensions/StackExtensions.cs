/*
 * Copies a stack. CopyTo writes top first, so the array is reversed before pushing, which keeps
 * the original top on top.
 */
using System.Collections.Generic;

namespace Assets.Src.Extensions
{
    public static class StackExtensions
    {
        public static Stack<T> Clone<T>(this Stack<T> original)
        {
            var arr = new T[original.Count];
            original.CopyTo(arr, 0);
            System.Array.Reverse(arr);
            return new Stack<T>(arr);
        }    
    }
}
