/*
 * Holds int, color and float shader properties for one object as a live MaterialPropertyBlock, as
 * dictionaries, or both. When CatchData is false, the first setter creates the block. When it is
 * true, values go into the dictionaries, and the block is built only when GetMaterialPropertyBlock
 * is called, which replays every stored value into it. Each setter also writes to the block once
 * it exists and then raises OnUpdated.
 */
using System;
using System.Collections.Generic;
using MapOperator.Runtime.Utils.Extensions;
using UnityEngine;
using UnityEngine.UIElements;

namespace MapOperator.Runtime.Graphics
{
    public class MaterialPropertyBlockWrapper
    {
        public Dictionary<string, Color> Colors;
        public Dictionary<string, float> Floats;
        public Dictionary<string, int> Ints;
        
        /// <summary>
        /// Should be set before the first setter: while it is false, values go only to the block
        /// and are not recorded in the dictionaries.
        /// </summary>
        public bool CatchData;
        private MaterialPropertyBlock _materialPropertyBlock;
        
        /// <summary>
        /// Raised after every SetInt, SetColor or SetFloat call, even when the value is unchanged.
        /// </summary>
        public event Action OnUpdated;

        public void SetInt(string name, int value)
        {
            Validate();
            
            _materialPropertyBlock?.SetInt(name,value);
            
            if (CatchData)
            {
                Ints ??= new Dictionary<string, int>();
                Ints.AddOrReplace(name,value);
            }
            
            InvokeOnUpdate();
        }
        
        public void SetColor(string name, Color value)
        {
            Validate();
            
            _materialPropertyBlock?.SetColor(name,value);
            
            if (CatchData)
            {
                Colors ??= new Dictionary<string, Color>();
                Colors.AddOrReplace(name,value);
            }

            InvokeOnUpdate();
        }
        
        public void SetFloat(string name, float value)
        {
            Validate();
            _materialPropertyBlock?.SetFloat(name,value);
            
            if (CatchData)
            {
                Floats ??= new Dictionary<string, float>();
                Floats.AddOrReplace(name,value);
            }

            InvokeOnUpdate();
        }

        private void Validate()
        {
            // In recording mode the block is not created here, so values reach it only once
            // GetMaterialPropertyBlock builds it.
            if (!CatchData && _materialPropertyBlock == null)
            {
                CreateMaterialPropertyBlock();
            }
        }

        /// <summary>
        /// Creates the block on the first request and fills it from the dictionaries; later setters
        /// then update both the block and the dictionaries.
        /// </summary>
        public MaterialPropertyBlock GetMaterialPropertyBlock()
        {                          
            if (_materialPropertyBlock == null)
            {
                CreateMaterialPropertyBlock();
            }

            return _materialPropertyBlock;
        }

        private void CreateMaterialPropertyBlock()
        {
            _materialPropertyBlock = new MaterialPropertyBlock();
    
            // Replays stored values in the order ints, colors, floats.
            SetInts();
            SetColors();
            SetFloats();
            
        }
        
        private void SetInts()
        {
            if (Ints == null) return;

            foreach (string key in Ints.Keys)
            {
                _materialPropertyBlock.SetInt(key,Ints[key]);
            }
        }
        
        private void SetColors()
        {
            if (Colors == null) return;

            foreach (string key in Colors.Keys)
            {
                _materialPropertyBlock.SetColor(key,Colors[key]);
            }
        }
        
        private void SetFloats()
        {
            if (Floats == null) return;

            foreach (string key in Floats.Keys)
            {
                _materialPropertyBlock.SetFloat(key,Floats[key]);
            }
        }
        
        private void InvokeOnUpdate()
        {
            OnUpdated?.Invoke();
        }
    }
}
