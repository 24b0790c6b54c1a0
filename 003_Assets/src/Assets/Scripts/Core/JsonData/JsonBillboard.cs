/*
 * Describes a billboard's size, position and texture URLs from JSON. Convert turns the flat
 * position array into vectors, and Release afterwards drops the serialized strings and array while
 * keeping those vectors.
 */
using Assets.Scripts.Core.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Core.JsonData
{
    [System.Serializable]
    public class JsonBillboard
    {
        public string name;
        public float width;
        public float height;
        public float[] position;
        [NonSerialized] public List<Vector3> vposition;
        public string texture_url;
        public string white_mask_url;

        public JsonBillboard Convert()
        {
            // An existing vposition is kept, so calling Convert again after Release does not touch
            // the released array.
            this.vposition = vposition ?? TypeConverter.ArrayToVector3(position);
            return this;
        }

        public void Release()
        {
            this.name = null;
            this.position = null;
            this.texture_url = null;
            this.white_mask_url = null;
        }
    }
}
