/*
 * Keeps a panel of editing widgets over a world-space node and answers whether a screen point lies
 * on one of them. Each frame Update projects the followed node through the main camera and moves
 * this transform to that screen point. The hit tests compare a point with a widget's current
 * position and half its width and height, so callers must pass coordinates in that same screen
 * space. SetMode swaps which of the twist and rotate widgets is visible.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Evrivik.RCTM.Views {
    public class CoasterNodeWidgets : MonoBehaviour {
        public enum Mode {
            NodeEditing,
            InsertEditing
        }

        protected GameObject nodeToFollow;
        [SerializeField]
        private RectTransform twistWidget;
        [SerializeField]
        private RectTransform moveWidget;
        [SerializeField]
        private RectTransform heightWidget;
        [SerializeField]
        private RectTransform rotateWidget;

        /// <summary>
        /// Only changed through SetMode; Awake resets it to NodeEditing without touching widget
        /// visibility.
        /// </summary>
        private Mode mode;

        public void Awake() {
            nodeToFollow = null;
            mode = Mode.NodeEditing;
        }

        public void SetNodeToFollow(GameObject node) {
            nodeToFollow = node;
        }

        public void Update() {
            // With no node or no main camera the panel simply stays where it last was.
            if (nodeToFollow != null) {
                if (Camera.main != null) {
                    Vector3 screenPosition = Camera.main.WorldToScreenPoint(nodeToFollow.transform.position);
                    
                    // WorldToScreenPoint puts the distance from the camera in z; zeroing it keeps
                    // the panel on the screen plane.
                    screenPosition.z = 0;                    
                    transform.position = screenPosition;
                }
            }
        }

        public bool IsMoveButtonPressed(Vector2 position) {
            Vector3 widgetPosition = moveWidget.gameObject.transform.position;
            Vector2 widgetPosition2D = new Vector2(widgetPosition.x, widgetPosition.y);
            Vector2 diff = position - widgetPosition2D;

            // Example: a widget at (100,200) with GetWidth 80 and GetHeight 40, point (130,210)
            // gives diff (30,10); 30 < 40 and 10 < 20, so it is a hit. Points exactly on the edge
            // miss because the comparisons are strict.
            return (Mathf.Abs(diff.x) < moveWidget.GetWidth() / 2.0f &&
                Mathf.Abs(diff.y) < moveWidget.GetHeight() / 2.0f);
        }

        public bool IsTwistButtonPressed(Vector2 position) {
            Vector3 widgetPosition = twistWidget.gameObject.transform.position;
            Vector2 widgetPosition2D = new Vector2(widgetPosition.x, widgetPosition.y);
            Vector2 diff = position - widgetPosition2D;

            return (Mathf.Abs(diff.x) < twistWidget.GetWidth() / 2.0f &&
                Mathf.Abs(diff.y) < twistWidget.GetHeight() / 2.0f);
        }

        public bool IsHeightButtonPressed(Vector2 position) {
            Vector3 widgetPosition = heightWidget.gameObject.transform.position;
            Vector2 widgetPosition2D = new Vector2(widgetPosition.x, widgetPosition.y);
            Vector2 diff = position - widgetPosition2D;

            return (Mathf.Abs(diff.x) < heightWidget.GetWidth() / 2.0f &&
                Mathf.Abs(diff.y) < heightWidget.GetHeight() / 2.0f);
        }

        /// <summary>
        /// Only twist and rotate are toggled; move and height keep whatever state they already had.
        /// </summary>
        public void SetMode(Mode newMode) {
            mode = newMode;

            if (mode == Mode.NodeEditing) {
                twistWidget.gameObject.SetActive(true);
                rotateWidget.gameObject.SetActive(false);

            } else if (mode == Mode.InsertEditing) {
                twistWidget.gameObject.SetActive(false);
                rotateWidget.gameObject.SetActive(true);
            }
        }
    }
}
