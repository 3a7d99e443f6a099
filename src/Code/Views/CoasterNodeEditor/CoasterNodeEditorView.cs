/*
 * Takes a node widget object handed in through UpdateView, puts it under this view's transform and
 * keeps its CoasterNodeWidgets component so later requests can show or hide it. The static
 * TurnOn/TurnOff helpers build a CoasterNodeEditorData and route it through ViewManager only while
 * this view is active, so calls made while it is closed do nothing. Detaching, whether requested
 * or during TransitionOut, releases every child of the view, not just the widgets.
 */
using UnityEngine;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.MemoryManagement;

namespace Evrivik.RCTM.Views {
    public class CoasterNodeEditorView : BaseView {
        public enum CoasterNodeEditorUpdateType {
            AttachNodeWidgets,
            DetachNodeWidgets,
            TurnOffNodeWidgets,
            TurnOnNodeWidgets
        }

        public class CoasterNodeEditorData {
            public CoasterNodeEditorUpdateType updateType;
            public GameObject widgets;
            public float value;
        }

        /// <summary>
        /// Set by AttachNodeWidgets and cleared by DetachNodeWidgets; on/off requests are ignored
        /// while it is null.
        /// </summary>
        private CoasterNodeWidgets nodeWidgets;
        
        public override void UpdateView(object data) {
            // Payloads of other types skip the switch but still reach base.UpdateView below.
            if (data is CoasterNodeEditorData) {
                CoasterNodeEditorData nodeEditorData = data as CoasterNodeEditorData;
                switch (nodeEditorData.updateType) {
                case CoasterNodeEditorUpdateType.AttachNodeWidgets:
                    nodeEditorData.widgets.transform.SetParent(transform);
                    nodeWidgets = nodeEditorData.widgets.GetComponent<CoasterNodeWidgets>();
                    break;
                case CoasterNodeEditorUpdateType.DetachNodeWidgets:
                    // DetachChildren unparents every child of this view, so anything else parented
                    // here is released too.
                    transform.DetachChildren();
                    nodeWidgets = null;
                    break;
                case CoasterNodeEditorUpdateType.TurnOnNodeWidgets:
                    if (nodeWidgets != null) {
                        nodeWidgets.gameObject.SetActive(true);
                    }
                    break;
                case CoasterNodeEditorUpdateType.TurnOffNodeWidgets:
                    if (nodeWidgets != null) {
                        nodeWidgets.gameObject.SetActive(false);
                    }
                    break;
                }
            }

            base.UpdateView(data);
        }

        public override void TransitionOut(ViewTransitionComplete onOutComplete) {
            // Children are released before the base transition runs, so the attached widgets are
            // no longer under this view when it goes out.
            transform.DetachChildren();

            base.TransitionOut(onOutComplete);
        }
        
        public static void TurnOffNodeWidgets() {
            // The active-view check makes these helpers safe to call from anywhere; when the
            // editor is not open the request is dropped rather than queued.
            if (ViewManager.Instance.IsActiveView((int)ViewID.CoasterNodeEditorView)) {
                CoasterNodeEditorData data = new CoasterNodeEditorData();

                data.updateType = CoasterNodeEditorUpdateType.TurnOffNodeWidgets;

                ViewManager.Instance.UpdateView((int)ViewID.CoasterNodeEditorView, data);
            }
        }

        public static void TurnOnNodeWidgets() {
            if (ViewManager.Instance.IsActiveView((int)ViewID.CoasterNodeEditorView)) {
                CoasterNodeEditorData data = new CoasterNodeEditorData();

                data.updateType = CoasterNodeEditorUpdateType.TurnOnNodeWidgets;

                ViewManager.Instance.UpdateView((int)ViewID.CoasterNodeEditorView, data);
            }
        }
    }
}
