// Stand-in for Headspring's Enumeration (Headspring), a replacement: a class-based enumeration whose
// members are the public static readonly fields of the derived type, each with a value and a
// display name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Headspring
{
    public abstract class Enumeration<TEnumeration, TValue>
        where TEnumeration : Enumeration<TEnumeration, TValue>
        where TValue : IComparable
    {
        protected Enumeration(TValue value, string displayName)
        {
            Value = value;
            DisplayName = displayName;
        }

        public TValue Value { get; }

        public string DisplayName { get; }

        /// <summary>
        /// The public static fields of TEnumeration that hold one of its members, in declaration order.
        /// </summary>
        public static IEnumerable<TEnumeration> GetAll()
        {
            return typeof(TEnumeration)
                .GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)
                .Where(f => f.FieldType == typeof(TEnumeration))
                .Select(f => (TEnumeration)f.GetValue(null))
                .ToList();
        }

        /// <summary>
        /// The member with this display name; throws if there is none.
        /// </summary>
        public static TEnumeration Parse(string displayName)
        {
            var match = GetAll().FirstOrDefault(x => x.DisplayName == displayName);
            if (match == null)
            {
                throw new ArgumentException($"'{displayName}' is not a valid display name of {typeof(TEnumeration).Name}.", nameof(displayName));
            }

            return match;
        }

        public override bool Equals(object obj)
        {
            return obj is Enumeration<TEnumeration, TValue> other
                && GetType() == other.GetType()
                && Value.Equals(other.Value);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
