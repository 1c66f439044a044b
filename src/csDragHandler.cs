/*
 * Makes a UI piece either drag within a screen-space box or rotate about its own position, plus an
 * optional click to rotate by a fixed step. Box limits are given in 1920x1200 reference units
 * around the screen centre. SetupConstraints converts them to pixels for OnDrag, Clamp and
 * CheckNeedClamp. In rotate mode, a grab on a transparent pixel is handed to the lower rotatable
 * piece under the pointer, and later drag events are relayed to it. CheckPosition runs on enable,
 * click, drag end and reset; it snaps a non-draggable piece back to its start and clamps.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class csDragHandler : MonoBehaviour, IDragHandler, IEventSystemHandler, IEndDragHandler, IBeginDragHandler
{
    /// <summary>
    /// This can be any component; it receives begin and end drag calls only if it implements the
    /// matching interface.
    /// </summary>
    public MonoBehaviour cBeginEndDragHandler;

    [Space(20)]
    public bool bResetAfterDrag;
    public bool bEnableClickToRotate;
    public bool bRotateRoundCenter;
    public bool bDragOnTop;
    public bool bEnableDrag = true;

    /// <summary>
    /// Degrees applied per click by OnClick.
    /// </summary>
    public int iRotationJump = -45;
    /// <summary>
    /// This alpha is applied during a drag only when a CanvasGroup is present.
    /// </summary>
    public float fDragAlpha = 0.8f;

    [Space(20)]
    public GameObject goRotateOutter;
    public GameObject goRotateInner;

    /// <summary>
    /// Scale the piece's per-event rotation change onto the outer and inner objects; a value of -1
    /// turns them the opposite way.
    /// </summary>
    public float fRotationOutterMult = 1f;
    public float fRotationInnerMult = 1f;

    /// <summary>
    /// Largest pointer move in pixels accepted per rotate event on either axis.
    /// </summary>
    float fDragLimit = 300;

    [Space(20)]
    public Vector2 v2ConstraintsX;
    /// <summary>
    /// X acts as the upper bound and Y as the lower bound, as the clamps test them; (0,0) turns the
    /// limit off.
    /// </summary>
    public Vector2 v2ConstraintsY;

    /// <summary>
    /// Pixel versions rebuilt by SetupConstraints.
    /// </summary>
    private Vector2 v2ConstraintsX_outter;
    private Vector2 v2ConstraintsY_outter;


    private CanvasGroup canvasGroup;
    private Canvas canvas;
    private bool bDragging;

    /// <summary>
    /// Captured at Start and again at each drag begin, so ResetPosition returns to where the last
    /// drag started.
    /// </summary>
    private Vector2 v2OriginalPos;
    /// <summary>
    /// Captured only in Start and used by CheckPosition to undo movement of a non-draggable piece.
    /// </summary>
    private Vector2 v2OriginalAnchoredPos;

    private Vector2 v2LastConvertedMSPos;

    private GameObject goForwardingTarget;

    /// <summary>
    /// Counts rotate events; the first one only captures the offset.
    /// </summary>
    private int iDragCounter;

    private float fRotateOffset;

    private RectTransform myRectTransform;
    
    void Start()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        canvas = GetComponent<Canvas>();

        v2OriginalPos = transform.position;

        myRectTransform = GetComponent<RectTransform>();
        v2OriginalAnchoredPos = myRectTransform.anchoredPosition;
    }

    void OnEnable()
    {
        CheckPosition();
    }

    public bool CanDrag(PointerEventData eventData)
    {
        // The texture must be readable for GetPixel. Local rect units are used directly as texel
        // coordinates.
        Texture2D tex = GetComponent<Image>().sprite.texture;

        Vector2 xy = ScreenToPixel(eventData.position);
        UnityEngine.Color c = tex.GetPixel((int)xy.x, (int)xy.y);
        print("csDragHandler::OnDrag this = " + this + ", xy = " + xy + ", c = " + c);
        // Any pixel with alpha above 0.1 counts as solid.
        if (c.a > 0.1f)
        {
            return true;
        }
        return false;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!bEnableDrag)
        {
            return;
        }

        // bDragging is set before the transparency test; the forwarding branch overrides it.
        bDragging = true;
        v2OriginalPos = transform.position;
        print("csDragHandler::OnDragBegin v2OriginalPos = " + v2OriginalPos);

        if (canvasGroup)
        {
            // Turning raycasts off lets drop targets underneath receive the drop.
            canvasGroup.blocksRaycasts = false;
            canvasGroup.alpha = fDragAlpha;
        }
        if (bDragOnTop)
        {

            transform.SetAsLastSibling();
        }

        if (cBeginEndDragHandler is IBeginDragHandler)
        {
            (cBeginEndDragHandler as IBeginDragHandler).OnBeginDrag(eventData);
        }

        // Drag events start without the pixel threshold.
        eventData.useDragThreshold = false;

        if (bRotateRoundCenter )
        {
            print("csDragHandler::OnDragBegin START this = " + this);

            if (CanDrag(eventData))
            {
                // This is overwritten on the first OnDrag, once the pointer angle is known.
                fRotateOffset = -transform.rotation.eulerAngles.z;
                iDragCounter = 0;
            }
            else
            {
                // Clicked on a transparent pixel: the drag is handed to the topmost lower rotatable
                // piece under the pointer whose opaque pixel was hit. This piece is skipped by
                // itself, as with a CanvasGroup it is already out of the raycast.
                List<RaycastResult> results = new List<RaycastResult>();
                EventSystem.current.RaycastAll(eventData, results);

                csDragHandler dragHandler = null;
                if (results.Count > 0)
                {

                    for (int i = 0; i < results.Count; ++i)
                    {
                        dragHandler = results[i].gameObject.GetComponent<csDragHandler>();
                        print("csDragHandler::OnDragBegin checking raycastResults[" + i + "].gameObject = " + results[i].gameObject);

                        if (dragHandler != null && dragHandler != this && dragHandler.CanDrag(eventData))
                        {
                            goForwardingTarget = results[i].gameObject;
                            // The target is started directly, so its own begin-drag state (offset,
                            // counter, bDragging) is set up.
                            goForwardingTarget.GetComponent<IBeginDragHandler>().OnBeginDrag(eventData);
                            break;
                        }
                    }
                }

                print("csDragHandler::OnDragBegin DETEXTED EMPTY .. attempting to pass through next = " + goForwardingTarget + ", raycastResults.count = " + results.Count);

                // Constraints and last mouse position are not set up for a forwarded drag; with no
                // piece beneath, the drag turns nothing.
                bDragging = goForwardingTarget != null;
                return;
            }
        }

        // Only the non-forwarded path reaches this point.
        SetupConstraints();
        // This seeds the jump check in OnDrag.
        v2LastConvertedMSPos = GUIUtility.GUIToScreenPoint(Input.mousePosition);
        print("csDragHandler::OnDragBegin v2ConstraintsX_outter = " + v2ConstraintsX_outter + ", v2ConstraintsY_outter = " + v2ConstraintsY_outter);
    }

    private void SetupConstraints()
    {
        // For a 960x600 screen, both factors are 2. An X limit of (-400,400) becomes (-200,200)
        // plus 480, giving (280,680) pixels. A Y limit of (300,-300) becomes (450,150), with 450
        // as the top and 150 as the bottom.
        float fMult = 1920 / (float)Screen.width;
        float fMultHeight = 1200 / (float)Screen.height;

        if (v2ConstraintsX.x != 0 || v2ConstraintsX.y != 0)
        {
            v2ConstraintsX_outter = v2ConstraintsX;
            v2ConstraintsX_outter.x *= 1 / fMult;
            v2ConstraintsX_outter.y *= 1 / fMult;

            v2ConstraintsX_outter.x += Screen.width / 2f;
            v2ConstraintsX_outter.y += Screen.width / 2f;

        }
        else
        {
            v2ConstraintsX_outter.x = 0;
            v2ConstraintsX_outter.y = 0;
        }

        if (v2ConstraintsY.x != 0 || v2ConstraintsY.y != 0)
        {
            v2ConstraintsY_outter = v2ConstraintsY;
            v2ConstraintsY_outter.x *= 1 / fMultHeight;
            v2ConstraintsY_outter.y *= 1 / fMultHeight;

            v2ConstraintsY_outter.x += Screen.height / 2f;
            v2ConstraintsY_outter.y += Screen.height / 2f;

        }
        else
        {
            v2ConstraintsY_outter.x = 0;
            v2ConstraintsY_outter.y = 0;
        }
    }

    public void OnDrag(PointerEventData eventData)
    { 
        if (!bEnableDrag || !bDragging)
        {
            return;
        }

        // A forwarded drag is relayed whole; this piece does not move.
        if (goForwardingTarget)
        {
            goForwardingTarget.GetComponent<IDragHandler>().OnDrag(eventData);
        }
        else if (bRotateRoundCenter)
        {
            
            Vector2 v2Mouse = GUIUtility.GUIToScreenPoint(Input.mousePosition);
            // If the last position was (500,300) and the pointer is now at (900,310), dx is 400,
            // which exceeds 300. The event is skipped, and only the stored position is updated.
            if (Mathf.Abs(v2LastConvertedMSPos.x - v2Mouse.x) > fDragLimit || Mathf.Abs(v2LastConvertedMSPos.y - v2Mouse.y) > fDragLimit)
            {
                print("csDragHandler::OnDrag *WARNING* drag jump detected v2MSConverted = " + v2Mouse + ", v2LastConvertedMSPos = " + v2LastConvertedMSPos);
                v2LastConvertedMSPos = v2Mouse;
                return;
            }
            v2LastConvertedMSPos = v2Mouse;
            

            // This makes the pointer relative to the piece's own position, so the angle is
            // measured around it.
            v2Mouse.x -= transform.position.x;
            v2Mouse.y -= transform.position.y;

            // The angle is in degrees, from -180 to 180, measured from the positive X axis.
            float fAngleZ =  Mathf.Atan2(v2Mouse.y, v2Mouse.x) * Mathf.Rad2Deg;
            fAngleZ += fRotateOffset;

            // Grabbing at z=30 sets the offset to -30. If the first event has a pointer angle of
            // 10, the offset becomes 20. A later pointer angle of 55 then gives a rotation of 75,
            // which is the start angle plus the pointer's turn.
            if ( iDragCounter++ == 0)
            {
                // capture and set initial offest .. to correct for rotstion and mouse angle
                fRotateOffset = -fAngleZ;
                return;
            }

            // Passing through a Quaternion normalises the angle to 0-360 so it can be compared
            // with the current z.
            float fMyRot = Quaternion.Euler(new Vector3(0, 0, fAngleZ)).eulerAngles.z;
            // For a target of 5 and a current z of 355, the difference is -350; adding 360 gives
            // the real step of 10.
            float fRotDiff = fMyRot - transform.rotation.eulerAngles.z;
            if (fRotDiff > 300)
            {
                fRotDiff -= 360;
            }
            else if (fRotDiff < -300)
            {
                fRotDiff += 360;
            }

            transform.rotation = Quaternion.Euler(new Vector3(0, 0, fAngleZ));

            if(goRotateInner != null)
            {
                goRotateInner.transform.Rotate(0, 0, fRotDiff * fRotationInnerMult);
                print("csDragHandler::OnDrag goRotateChild = " + goRotateInner + ", rot.z = " + goRotateInner.transform.rotation.eulerAngles.z + ", fMyRotDiff = " + fRotDiff + ", fRotationInnerMult = " + fRotationInnerMult);
            }
            if (goRotateOutter != null)
            {
                goRotateOutter.transform.Rotate(0, 0, fRotDiff * fRotationOutterMult);
                print("csDragHandler::OnDrag goRotateChild = " + goRotateOutter + ", rot.z = " + goRotateOutter.transform.rotation.eulerAngles.z + ", fMyRotDiff = " + fRotDiff + ", fRotationOutterMult = " + fRotationOutterMult);
            }
        }
        else
        {
            // In move mode, the piece moves by the event's screen-pixel delta, and the result is
            // then clamped.
            Vector2 v2PosDragged = transform.position + (Vector3)eventData.delta;
            v2LastConvertedMSPos = v2PosDragged;

            Vector2 v2PosClamped = v2PosDragged;
            if (v2ConstraintsX_outter.x != 0 || v2ConstraintsX_outter.y != 0)
            {
                if (v2PosClamped.x < v2ConstraintsX_outter.x)
                {
                    v2PosClamped.x = v2ConstraintsX_outter.x;
                }
                if (v2PosClamped.x > v2ConstraintsX_outter.y)
                {
                    v2PosClamped.x = v2ConstraintsX_outter.y;
                }
            }

            if (v2ConstraintsY_outter.x != 0 || v2ConstraintsY_outter.y != 0)
            {
                // Y is limited against the top bound first, then the bottom.
                if (v2PosClamped.y > v2ConstraintsY_outter.x)
                {
                    v2PosClamped.y = v2ConstraintsY_outter.x;
                }
                if (v2PosClamped.y < v2ConstraintsY_outter.y)
                {
                    v2PosClamped.y = v2ConstraintsY_outter.y;
                }
            }

            transform.position = v2PosClamped;
        }
    }

    /// <summary>
    /// This makes the same tests as Clamp but only reports them, so the piece does not move.
    /// </summary>
    public bool CheckNeedClamp()
    {
        return CheckNeedClamp(transform.position);
    }

    public bool CheckNeedClamp(Vector2 v2PosClamped)
    {
        // Limits are rebuilt for the current screen size because this can be called outside a
        // drag.
        SetupConstraints();

        if (v2ConstraintsX_outter.x != 0 || v2ConstraintsX_outter.y != 0)
        {
            if (v2PosClamped.x < v2ConstraintsX_outter.x)
            {
                return true;
            }
            if (v2PosClamped.x > v2ConstraintsX_outter.y)
            {
                return true;
            }
        }

        if (v2ConstraintsY_outter.x != 0 || v2ConstraintsY_outter.y != 0)
        {
            if (v2PosClamped.y > v2ConstraintsY_outter.x)
            {
                return true;
            }
            if (v2PosClamped.y < v2ConstraintsY_outter.y)
            {
                return true;
            }
        }
        return false;

    }

    /// <summary>
    /// Works like the OnDrag clamp but uses the current position and freshly built limits.
    /// </summary>
    public void Clamp()
    {
        SetupConstraints();

        Vector2 v2PosClamped = transform.position;

        if (v2ConstraintsX_outter.x != 0 || v2ConstraintsX_outter.y != 0)
        {
            if (v2PosClamped.x < v2ConstraintsX_outter.x)
            {
                v2PosClamped.x = v2ConstraintsX_outter.x;
            }
            if (v2PosClamped.x > v2ConstraintsX_outter.y)
            {
                v2PosClamped.x = v2ConstraintsX_outter.y;
            }
        }

        if (v2ConstraintsY_outter.x != 0 || v2ConstraintsY_outter.y != 0)
        {
            if (v2PosClamped.y > v2ConstraintsY_outter.x)
            {
                v2PosClamped.y = v2ConstraintsY_outter.x;
            }
            if (v2PosClamped.y < v2ConstraintsY_outter.y)
            {
                v2PosClamped.y = v2ConstraintsY_outter.y;
            }
        }

        transform.position = v2PosClamped;
    }

    Vector2 ScreenToPixel(Vector2 v2ScreenPos)
    {
        Vector2 localPos;
        RectTransform myRect = GetComponent<RectTransform>();
        // Passing a null camera treats the rect as a screen-space overlay. On failure, the result
        // is (0,0).
        bool bOnPicture = RectTransformUtility.ScreenPointToLocalPointInRectangle(myRect, v2ScreenPos, null, out localPos);
        if (!bOnPicture)
        {
            return new Vector2(0, 0);
        }


        // Local coordinates are centred, so half the width and height are added to move the origin
        // to the bottom-left. In a 200x100 rect, (-30,20) becomes (70,70).
        int x = (int)localPos.x;
        int y = (int)localPos.y;
        if (x < 0)
        {
            x += (int)myRect.rect.width / 2;
        }
        else
        {
            x += (int)myRect.rect.width / 2;
        }

        if (y > 0)
        {
            y += (int)myRect.rect.height / 2;
        }
        else
        {
            y += (int)myRect.rect.height / 2;
        }


        return new Vector2(x, y);
    }

    public void OnClick()
    {
        print("csDragHandler::OnClick " + bEnableClickToRotate + ", " + bDragging);
        // Clicks during a drag do not rotate.
        if (bEnableClickToRotate && !bDragging)
        {
            this.transform.Rotate(0, 0, iRotationJump);
            // The call with null eventData runs the usual end-of-drag steps; the hovered log is
            // skipped.
            OnEndDrag(null);
        }

        CheckPosition();
    }

    private void CheckPosition()
    { 
        // OnEnable can run before Start, when myRectTransform is still null; in that case only
        // Clamp runs.
        if (!bEnableDrag && myRectTransform != null )
        {
            if (myRectTransform.anchoredPosition != v2OriginalAnchoredPos)
            {
                print("csDragHandler::CheckPosition ***WARNING*** detected movement in drag dissabled item .. attempting to correct");
                myRectTransform.anchoredPosition = v2OriginalAnchoredPos;
            }
        }

        Clamp();
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // With dragging disabled, only the external end handler and CheckPosition run.
        if (bEnableDrag)
        {
            print("csDragHandler::OnEndDrag bResetAfterDrag = " + bResetAfterDrag + ", goForwardingTarget = " + goForwardingTarget);
            bDragging = false;
            if (canvasGroup)
            {
                canvasGroup.blocksRaycasts = true;
                canvasGroup.alpha = 1.0f;
            }
            // A forwarded drag is ended on the target and cleared; this piece's end handler is
            // skipped.
            if (goForwardingTarget)
            {
                // The forwarded case returns early, so the external end handler and CheckPosition
                // do not run for this piece.
                goForwardingTarget.GetComponent<IEndDragHandler>().OnEndDrag(eventData);
                goForwardingTarget = null;
                return;
            }

            // The hovered list is only logged.
            if (eventData != null && eventData.hovered != null)
            {
                for (int i = 0; i < eventData.hovered.Count; ++i)
                {
                    print("csDragHandler::OnEndDrag hovered[" + i + "] = " + eventData.hovered[i]);
                    if (eventData.hovered[i].GetComponent<UnityEngine.UI.Image>())
                    {
                        print("csDragHandler::OnEndDrag sprite = " + eventData.hovered[i].GetComponent<UnityEngine.UI.Image>().sprite);
                    }

                }

            }


            if (bResetAfterDrag)
            {
                // This returns the piece to where this drag began.
                ResetPosition();
            }
        }

        if (cBeginEndDragHandler is IEndDragHandler)
        {
            (cBeginEndDragHandler as IEndDragHandler).OnEndDrag(eventData);
        }

        CheckPosition();
    }

    public void ResetPosition()
    {
        transform.position = v2OriginalPos;
        print("csDragHandler::ResetPosition transform.position = " + transform.position);

        CheckPosition();
    }
}
