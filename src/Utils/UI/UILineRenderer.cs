using UnityEngine;
using UnityEngine.UI;

namespace MapOperator.Runtime.Utils.UI
{
    public class UILineRenderer : MonoBehaviour
    {
        private RectTransform object1 = default;
        private RectTransform object2 = default;
        private RectTransform rectTransform = default;
        public Image Image { get; private set; }

        void Start()
        {
            Image = GetComponent<Image>();
            rectTransform = GetComponent<RectTransform>();
        }

        // Update is called once per frame
        void Update()
        {
            if (object1.gameObject.activeSelf && object2.gameObject.activeSelf)
            {
                // When the endpoints lie within 0.1 of each other, the previous layout is kept
                // rather than computing a degenerate direction.
                if ((object1.position - object2.position).sqrMagnitude < 0.01f)
                    return;
                rectTransform.position = (object1.position + object2.position) / 2;
                var difference = object2.position - object1.position;
                // Dividing by lossyScale.x keeps the line's world length equal to the endpoint
                // distance on scaled canvases.
                rectTransform.sizeDelta = new Vector3(difference.magnitude / rectTransform.lossyScale.x, 5);
                // Atan returns angles from -90 to 90 degrees, which covers every orientation of an
                // undirected line; dx = 0 gives an infinite slope and therefore 90 degrees.
                rectTransform.rotation = Quaternion.Euler(new Vector3(0, 0, 180 * Mathf.Atan(difference.y / difference.x) / Mathf.PI));
            }
        }

        public void SetObjects(GameObject one, GameObject two)
        {
            object1 = one.GetComponent<RectTransform>();
            object2 = two.GetComponent<RectTransform>();

            // The pair is swapped here so that object1 has the smaller local x when it is set.
            if (object1.localPosition.x > object2.localPosition.x)
            {
                var temp = object1;
                object1 = object2;
                object2 = temp;
            }
        }
    }
}
