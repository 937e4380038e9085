/*
 * Asset holding an array of balcony drafts; when the editor validates it, it forwards OnValidate
 * to every draft in the array.
 */
using UnityEngine;

namespace MapOperator.Runtime.Drafts.Balconies
{
    [CreateAssetMenu(fileName = "BalconiesSet", menuName = "MapOperator/Balcony/Set")]
    public class BalconiesSet : ScriptableObject
    {
        [SerializeField] private BalconyDraft[] balconies;
        
        public BalconyDraft[] Balconies => balconies;
        
        private void OnValidate()
        {
            foreach (var balcony in balconies)
                balcony.OnValidate();
        }
    }
}
