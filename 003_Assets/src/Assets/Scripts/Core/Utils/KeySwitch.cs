/*
 * Two switches track a set of keys and report on or off through IsOn and OnSwitch. AndSwitch is on
 * only when the set holds every value of the enum T, while OrSwitch is on while the set holds any
 * key. Each change reads IsOn before and after, so OnSwitch fires only on a transition, never for
 * a repeated add or for a remove that leaves the state unchanged.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Assets.Scripts.Core.Utils
{
    public class AndSwitch<T> : IKeySwitch<T>
    {
        //------------------------------------------------------
        // Public: Property
        //------------------------------------------------------
        public bool IsOn
        {
            get
            {
                // SetEquals compares contents exactly, so a value cast to T that the enum doesn't
                // define keeps the switch off.
                return(this.keys.SetEquals(this.allKeys));
            }
        }
        public event Action<bool> OnSwitch;

        //------------------------------------------------------
        // Private: Member
        //------------------------------------------------------
        private HashSet<T> keys = new HashSet<T>();
        /// <summary>
        /// Enum.GetValues throws ArgumentException when T is not an enum, so creating an AndSwitch
        /// with such a T fails here.
        /// </summary>
        private readonly T[] allKeys = Enum.GetValues(typeof(T)) as T[];

        //------------------------------------------------------
        // Public: Function
        //------------------------------------------------------
        public bool HasKey(T key)
        {
            return(this.keys.Contains(key));
        }

        public void AddKey(T key)
        {
            var current = this.IsOn;
            this.keys.Add(key);
            // With enum {A, B}, AddKey(A) stays off, AddKey(B) fires OnSwitch(true), and a second
            // AddKey(B) fires nothing.
            if(!current && this.IsOn)
            {
                this.OnSwitch?.Invoke(true);
            }
        }

        public void RemoveKey(T key)
        {
            var current = this.IsOn;
            this.keys.Remove(key);
            if(current && !this.IsOn)
            {
                this.OnSwitch?.Invoke(false);
            }
        }

        public void Clear()
        {
            var current = this.IsOn;
            this.keys.Clear();
            // Clearing always empties the set but reports false only if the switch was on.
            if(current)
            {
                this.OnSwitch?.Invoke(false);
            }
        }
    }

    public class OrSwitch<T> : IKeySwitch<T>
    {
        //------------------------------------------------------
        // Public: Property
        //------------------------------------------------------
        public bool IsOn
        {
            get
            {
                return(this.keys.Any());
            }
        }

        public event Action<bool> OnSwitch;

        //------------------------------------------------------
        // Private: Member
        //------------------------------------------------------
        HashSet<T> keys = new HashSet<T>();

        //------------------------------------------------------
        // Public: Function
        //------------------------------------------------------
        public bool HasKey(T key)
        {
            return(this.keys.Contains(key));
        }

        public void AddKey(T key)
        {
            var current = this.IsOn;
            this.keys.Add(key);
            if(!current && this.IsOn)
            {
                this.OnSwitch?.Invoke(true);
            }
        }

        public void RemoveKey(T key)
        {
            var current = this.IsOn;
            this.keys.Remove(key);
            // Removing the last key turns the switch off; removing a key not in the set changes
            // nothing.
            if(current && !this.IsOn)
            {
                this.OnSwitch?.Invoke(false);
            }
        }

        public void Clear()
        {
            var current = this.IsOn;
            this.keys.Clear();
            if(current)
            {
                this.OnSwitch?.Invoke(false);
            }
        }
    }
}
