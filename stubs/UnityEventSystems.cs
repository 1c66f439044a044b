// Stand-in for UnityEngine.EventSystems: raycasts over the UI's rects and pointer events sent as
// Unity's EventSystem sends them (click, drag and drop, enter and exit), and the keys as its input
// module sends them to the selected object (move, submit). Not Unity's code.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }

    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnRectTransformDimensionsChange() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position;
        public Vector2 delta;
        public Vector2 pressPosition;
        public GameObject pointerDrag;
        public GameObject pointerPress;
        public List<GameObject> hovered = new List<GameObject>();
        public bool useDragThreshold = true;
        public bool dragging;
        public bool eligibleForClick;
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }
        public int pixelDragThreshold = 10;
        private PointerEventData m_pointer;

        /// <summary>
        /// Unity's SetSelectedGameObject also sends OnDeselect to the old object and OnSelect to
        /// the new one, but here only the property changes, so no select or deselect handler runs.
        /// </summary>
        public void SetSelectedGameObject(GameObject go) { currentSelectedGameObject = go; }

        /// <summary>Topmost first: the active graphics that take raycasts and hold the point.</summary>
        public void RaycastAll(PointerEventData data, List<RaycastResult> results)
        {
            results.Clear();
            // Unity's GraphicRaycaster orders hits by canvas sorting and depth, but here the order
            // is reversed hierarchy order across the whole scene, so a later object wins whatever
            // its canvas.
            foreach (GameObject go in EngineHost.AllObjects().Reverse())
            {
                if (!go.activeInHierarchy) continue;
                Graphic g = go.GetComponent<Graphic>();
                if (g == null || !g.raycastTarget || !g.isActiveAndEnabled) continue;
                if (!((RectTransform)go.transform).ScreenRect().Contains(data.position)) continue;
                if (BlockedByGroup(go)) continue;
                results.Add(new RaycastResult { gameObject = go });
            }
        }

        private static bool BlockedByGroup(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                // Unity stops climbing at a CanvasGroup with ignoreParentGroups set, but here
                // every enabled group up to the root is checked.
                foreach (CanvasGroup cg in t.GetComponents<CanvasGroup>()) if (cg.enabled && !cg.blocksRaycasts) return true;
            }
            return false;
        }

        /// <summary>The object itself or its nearest parent with an active handler of that kind.</summary>
        public static GameObject GetEventHandler<T>(GameObject go) where T : IEventSystemHandler
        {
            for (Transform t = go == null ? null : go.transform; t != null; t = t.parent)
            {
                if (Handlers<T>(t.gameObject).Any()) return t.gameObject;
            }
            return null;
        }

        private static IEnumerable<T> Handlers<T>(GameObject go) =>
            go.GetComponents<Component>().Where(c => c is T && (!(c is Behaviour b) || b.isActiveAndEnabled)).Cast<T>().ToList();

        private static void Execute<T>(GameObject go, System.Action<T> a) where T : IEventSystemHandler
        {
            if (go == null) return;
            foreach (T h in Handlers<T>(go)) a(h);
        }

        public GameObject Topmost(Vector2 pos)
        {
            List<RaycastResult> arr = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = pos }, arr);
            return arr.Count > 0 ? arr[0].gameObject : null;
        }

        private PointerEventData Pointer => m_pointer ??= new PointerEventData(this);

        // ---- the keys, as Unity's input module sends them to the selected object, before the
        // scripts' Update: an arrow moves the selection to the nearest button or toggle that way,
        // Return, KeypadEnter and Space press the selected button or flip the selected toggle.
        // Sliders and scrollbars are left out of navigation (no script selects one), so Left and
        // Right never change a value here. With nothing selected the keys do nothing, as in Unity.
        private void Update()
        {
            Selectable sel = currentSelectedGameObject == null ? null : currentSelectedGameObject.GetComponent<Selectable>();
            if (sel == null || !sel.IsActive()) return;
            Vector2 v2Dir = Input.GetKeyDown(KeyCode.LeftArrow) ? new Vector2(-1, 0) : Input.GetKeyDown(KeyCode.RightArrow) ? new Vector2(1, 0)
                : Input.GetKeyDown(KeyCode.UpArrow) ? new Vector2(0, 1) : Input.GetKeyDown(KeyCode.DownArrow) ? new Vector2(0, -1) : Vector2.zero;
            if (v2Dir != Vector2.zero)
            {
                Selectable selNext = FindSelectable(sel, v2Dir);
                if (selNext != null) SetSelectedGameObject(selNext.gameObject);
            }
            else if ((Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Space)) && sel is IPointerClickHandler h)
            {
                // Unity's input module sends Submit to the selected object's ISubmitHandler, but
                // here OnPointerClick is called instead, with the shared pointer data. A held
                // arrow key also never repeats the move, unlike Unity's input module.
                h.OnPointerClick(Pointer);
            }
        }

        /// <summary>As Unity's Selectable finds one: from the edge that faces the direction, the
        /// active, interactable button or toggle ahead with the best dot / distance squared.</summary>
        private static Selectable FindSelectable(Selectable sel, Vector2 v2Dir)
        {
            Rect r = ((RectTransform)sel.transform).ScreenRect();
            Vector2 v2From = r.center + new Vector2(v2Dir.x * r.width / 2, v2Dir.y * r.height / 2);
            Selectable selBest = null;
            float fBest = 0;
            foreach (Selectable s in EngineHost.AllObjects().Where(go => go.activeInHierarchy).SelectMany(go => go.GetComponents<Selectable>()))
            {
                if (s == sel || !(s is Button || s is Toggle) || !s.enabled || !s.IsInteractable()) continue;
                Vector2 v2 = ((RectTransform)s.transform).ScreenRect().center - v2From;
                float fDot = v2.x * v2Dir.x + v2.y * v2Dir.y, fScore = fDot / (v2.x * v2.x + v2.y * v2.y);
                if (fDot > 0 && fScore > fBest) { fBest = fScore; selBest = s; }
            }
            return selBest;
        }

        // ---- the host's pointer, as Unity's input module handles a mouse
        public void PointerMove(Vector2 pos)
        {
            PointerEventData p = Pointer;
            p.delta = pos - p.position;
            p.position = pos;
            Input.mousePosition = pos;
            UpdateHover(Topmost(pos));
            if (p.pointerDrag != null && !p.dragging && (!p.useDragThreshold || (pos - p.pressPosition).magnitude >= pixelDragThreshold))
            {
                p.dragging = true;
                Execute<IBeginDragHandler>(p.pointerDrag, h => h.OnBeginDrag(p));
                if (p.pointerPress != p.pointerDrag) { p.pointerPress = null; p.eligibleForClick = false; }
            }
            if (p.dragging && p.pointerDrag != null) Execute<IDragHandler>(p.pointerDrag, h => h.OnDrag(p));
        }

        public void PointerDown(Vector2 pos)
        {
            PointerMove(pos);
            PointerEventData p = Pointer;
            GameObject goOver = Topmost(pos);
            p.delta = Vector2.zero;
            p.pressPosition = pos;
            p.useDragThreshold = true;
            p.eligibleForClick = true;
            p.dragging = false;
            // No IPointerDownHandler or IPointerUpHandler events are sent here, unlike Unity's
            // input module, which sends them on press and release.
            p.pointerPress = GetEventHandler<IPointerClickHandler>(goOver);
            p.pointerDrag = GetEventHandler<IDragHandler>(goOver);
        }

        public void PointerUp(Vector2 pos)
        {
            PointerMove(pos);
            PointerEventData p = Pointer;
            GameObject goOver = Topmost(pos);
            if (p.pointerPress != null && p.eligibleForClick && p.pointerPress == GetEventHandler<IPointerClickHandler>(goOver))
            {
                Execute<IPointerClickHandler>(p.pointerPress, h => h.OnPointerClick(p));
            }
            if (p.dragging && p.pointerDrag != null)
            {
                Execute<IDropHandler>(GetEventHandler<IDropHandler>(goOver), h => h.OnDrop(p));
                Execute<IEndDragHandler>(p.pointerDrag, h => h.OnEndDrag(p));
            }
            p.pointerPress = null;
            p.pointerDrag = null;
            p.dragging = false;
            p.eligibleForClick = false;
            UpdateHover(Topmost(pos));
        }

        private void UpdateHover(GameObject goOver)
        {
            PointerEventData p = Pointer;
            List<GameObject> arrNew = new List<GameObject>();
            for (Transform t = goOver == null ? null : goOver.transform; t != null; t = t.parent) arrNew.Add(t.gameObject);
            foreach (GameObject go in p.hovered.Where(g => !arrNew.Contains(g)).ToList()) Execute<IPointerExitHandler>(go, h => h.OnPointerExit(p));
            foreach (GameObject go in arrNew.Where(g => !p.hovered.Contains(g)).Reverse().ToList()) Execute<IPointerEnterHandler>(go, h => h.OnPointerEnter(p));
            p.hovered = arrNew;
        }
    }
}
