using System;
using System.Collections.Generic;
using Copper.Utils;
using UnityEngine;

namespace Copper.Module.ViewManagerSystem
{
    /// <summary>Opens and closes the game's views. A view is the prefab Resources/Views/&lt;ViewID name&gt;, instantiated
    /// under the main canvas, given its id and data, and taken in and out through its transitions. The views open form a
    /// stack: the view on top has the focus, and when it closes the focus passes to the view below.</summary>
    public class ViewManager : MonoBehaviour
    {
        public const string VIEWS_FOLDER = "Views/";

        class OpenView
        {
            public int key;
            public IView view;
            public GameObject gameObject;
            public bool opening;
        }

        static ViewManager instance;

        /// <summary>Views that RemoveAllViews keeps open unless asked to remove everything.</summary>
        [SerializeField] List<ViewID> stayAliveViews = new List<ViewID> { ViewID.MainHUDView };

        [SerializeField] Canvas mainCanvas;

        readonly List<OpenView> openViews = new List<OpenView>();

        public static ViewManager Instance
        {
            get
            {
                if (instance == null)
                {
                    new GameObject("ViewManager").AddComponent<ViewManager>();
                }
                return instance;
            }
        }

        void Awake()
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            if (mainCanvas == null)
            {
                var canvas = new GameObject("MainCanvas");
                canvas.transform.SetParent(transform, false);
                mainCanvas = canvas.AddComponent<Canvas>();
            }
        }

        void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        static int Key(IComparable viewId)
        {
            return viewId is string name ? StringHasher.AdHocHash(name) : Convert.ToInt32(viewId);
        }

        OpenView Find(IComparable viewId)
        {
            int key = Key(viewId);
            return openViews.Find(v => v.key == key);
        }

        OpenView Top
        {
            get { return openViews.Count > 0 ? openViews[openViews.Count - 1] : null; }
        }

        public Canvas GetMainCanvas()
        {
            return mainCanvas;
        }

        /// <summary>Opens the view; a view open already is left as it is (UpdateView hands data to it), as callers
        /// such as ParkEditor.OpenParkEntranceInfoPanel expect.</summary>
        public void AddView(IComparable viewId, object data = null)
        {
            OpenView open = Find(viewId);
            if (open != null)
            {
                return;
            }
            int key = Key(viewId);
            string name = Enum.IsDefined(typeof(ViewID), key) ? ((ViewID)key).ToString() : key.ToString();
            GameObject prefab = Resources.Load<GameObject>(VIEWS_FOLDER + name);
            if (prefab == null || prefab.GetComponent<IView>() == null)
            {
                Debug.LogWarning("ViewManager: no view prefab Resources/" + VIEWS_FOLDER + name);
                return;
            }
            OpenView below = Top;
            var go = (GameObject)Instantiate(prefab, mainCanvas.transform, false);
            go.name = name;
            open = new OpenView { key = key, view = go.GetComponent<IView>(), gameObject = go };
            openViews.Add(open);
            if (below != null)
            {
                below.view.ViewLostFocus();
            }
            open.view.SetViewID((ViewID)key);
            if (data != null)
            {
                open.view.UpdateView(data);
            }
            open.opening = true;
            open.view.TransitionIn(() => { });
            open.opening = false;
        }

        /// <summary>Closes the view; when it was on top and giveFocus is set, the view below gains the focus and is
        /// handed the data. A view does not close while it opens (the social view clears the screen as it opens).</summary>
        public void RemoveView(IComparable viewId, object data = null, bool giveFocus = true)
        {
            OpenView open = Find(viewId);
            if (open == null || open.opening)
            {
                return;
            }
            bool wasTop = open == Top;
            openViews.Remove(open);
            bool closed = false;
            open.view.TransitionOut(() =>
            {
                if (closed)
                {
                    return;
                }
                closed = true;
                open.view.DestroyView();
                Destroy(open.gameObject);
            });
            OpenView below = Top;
            if (wasTop && giveFocus && below != null)
            {
                below.view.ViewGainedFocus();
                if (data != null)
                {
                    below.view.UpdateView(data);
                }
            }
        }

        /// <summary>Closes every view but the stay-alive ones, or every one when removeStayAlive is set.</summary>
        public void RemoveAllViews(bool removeStayAlive = false)
        {
            foreach (OpenView open in openViews.ToArray())
            {
                if (removeStayAlive || !stayAliveViews.Contains((ViewID)open.key))
                {
                    RemoveView(open.key, null, false);
                }
            }
            if (Top != null)
            {
                Top.view.ViewGainedFocus();
            }
        }

        public void UpdateView(IComparable viewId, object data)
        {
            OpenView open = Find(viewId);
            if (open != null)
            {
                open.view.UpdateView(data);
            }
        }

        public bool IsActiveView(IComparable viewId)
        {
            return Find(viewId) != null;
        }

        /// <summary>The open view of that id as T (a stay-alive view such as the main HUD), or null.</summary>
        public T GetStayAliveView<T>(IComparable viewId) where T : Component
        {
            OpenView open = Find(viewId);
            return open != null ? open.gameObject.GetComponent<T>() : null;
        }

        /// <summary>Views that wait for the player's answer over whatever is open (a pack ceremony or a celebration waits
        /// for them; the shop, the build menu and the card rewards it may play over are not among them).</summary>
        [SerializeField] List<ViewID> overlayViews = new List<ViewID> { ViewID.GameDialogView, ViewID.ShopDialogView,
            ViewID.GameWarningMessageView, ViewID.EmptyOverlayWindow };

        /// <summary>Whether an overlay view is open over the game.</summary>
        public bool IsOverlayOpen()
        {
            return openViews.Exists(v => overlayViews.Contains((ViewID)v.key));
        }
    }
}
