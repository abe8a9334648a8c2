/*
 * Forwards pointer and drag events that this object receives to handlers on its ancestors, so a
 * child that catches input can still let a parent such as a scroll view react. Each handler checks
 * its own toggle and passes the event to Handle_onSomeParent. That method climbs the parent chain
 * and stops at the first level where some component took the event. A click is forwarded only when
 * no drag began since the last pointer down.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI.Extensions;
using System.Linq;
using System;

[ExecuteInEditMode]
public class UIEventSurviveForParent : MonoBehaviour
    , IPointerDownHandler, IPointerClickHandler, IPointerUpHandler
    , IDragHandler , IBeginDragHandler , IEndDragHandler
{

    #region Events fields

    public bool _propagate_Drag     = true;
    public bool _propagate_BeginDrag = true;
    public bool _propagate_EndDrag  = true;

    [Space(5)]
    public bool _propagate_PointerDown = true;

    public bool _propagate_PointerUp  = true;
    public bool _propagate_PointerClick = true;

    #endregion


    #region Other Fields

    [Space(5)]
    public bool _keep_component_on_top = false;

    [Space(15)]
    [SerializeField]
    public GameObject[] _whitelisted_gos;

    [SerializeField]
    public Component[] _blacklisted_Components_IN_PARENTS;
    /// <summary>
    /// Types skipped in parents unless their GameObject is whitelisted. Matching is by exact type,
    /// so subclasses are not excluded.
    /// </summary>
    private static Type[] _blacklistedTypes_IN_PARENTS = new Type[]
    {
        typeof(ScrollRectEx)
    };

    #endregion

    #region onDrags


    /// <summary>
    /// Clears the click flag even when drag propagation is off. It sends OnInitializePotentialDrag
    /// before OnBeginDrag, so a parent sets up its drag before the drag begins.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData)
    {
        _currentClick = false;

        if (!_propagate_BeginDrag)
            return;

        Handle_onSomeParent<IInitializePotentialDragHandler>(
                     parent =>
                     {
                         parent.OnInitializePotentialDrag(eventData);
                     });

        Handle_onSomeParent<IBeginDragHandler>(
                parent =>
                {
                    parent.OnBeginDrag(eventData);
                });
    }


    public void OnDrag(PointerEventData eventData)
    {
        if (!_propagate_Drag)
            return;

        Handle_onSomeParent<IDragHandler>(
                parent =>
                {
                    parent.OnDrag(eventData);
                });
    }


    public void OnEndDrag(PointerEventData eventData)
    {
        if (!_propagate_EndDrag)
            return;

        Handle_onSomeParent<IEndDragHandler>(
                parent =>
                {
                    parent.OnEndDrag(eventData);
                });
    }


    #endregion



    #region onPointers


    public void OnPointerDown(PointerEventData eventData)
    {
        _currentClick = true;
        if (!_propagate_PointerDown)
            return;

        Handle_onSomeParent<IPointerDownHandler>(
                      parent =>
                      {
                          parent.OnPointerDown(eventData);
                      });
    }


    public void OnPointerUp(PointerEventData eventData)
    {
        if (!_propagate_PointerUp)
            return;

        Handle_onSomeParent<IPointerUpHandler>(
                parent =>
                {
                    parent.OnPointerUp(eventData);
                });
    }


    public void OnPointerClick(PointerEventData eventData)
    {
        if (!_propagate_PointerClick)
            return;

        // Drops the click when a drag started after the pointer went down.
        if (!_currentClick)
        {
            return;
        }

        Handle_onSomeParent<IPointerClickHandler>(
              parent =>
              {
                  parent.OnPointerClick(eventData);
              });
    }

    #endregion




    /// <summary>
    /// At each ancestor level, every component implementing T is called, unless it is in the
    /// blacklist array or is of a blacklisted type on a GameObject that is not whitelisted. Several
    /// matching components on one level all get the event, and higher levels are checked only if
    /// none did.
    /// </summary>
    private void Handle_onSomeParent<T>(Action<T> action)
                     where T : IEventSystemHandler
    {
        var _target = this.transform.parent;
        bool handled = false;

        while (_target != null)
        {
            var allComponents = _target.GetComponents<Component>();
            foreach (var component in allComponents)
            {
                // Looks up the interface by its full name on the component's runtime type.
                if (component.GetType().GetInterface(typeof(T).ToString()) == null)
                    continue;

                if (_blacklisted_Components_IN_PARENTS.Any(c => c == component))
                    continue;

                if (_whitelisted_gos.Any(whiteGO => whiteGO == component.gameObject)
                    || !_blacklistedTypes_IN_PARENTS.Any(black => black == component.GetType()))
                {
                    action((T)(IEventSystemHandler)component);
                    handled = true;
                }
            }

            //Escape from cycle if something get!
            if (handled)
            {
                return;
            }

            _target = _target.parent;
        }

    }


    bool isBlockingAll()
    {
        if (_propagate_Drag) return false;
        if (_propagate_BeginDrag) return false;
        if (_propagate_EndDrag) return false;
        if (_propagate_PointerDown) return false;

        if (_propagate_PointerUp) return false;
        if (_propagate_PointerClick) return false;

        return true;
    }


    /// <summary>
    /// Starts true, so a click that arrives before any pointer down is still forwarded.
    /// </summary>
    bool _currentClick = true;
}
