/*
 * Moves this object with the pointer during a UI drag, keeping the grab offset, and reports the
 * start, each move and the end through three events.
 */
using CoreFramework;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace War
{
public sealed class DragHandler : MonoBehaviour,
	IBeginDragHandler, IDragHandler, IEndDragHandler
{
	public event Action OnStartMoving = null;
	public event Action OnMoving = null;
	public event Action OnEndMoving = null;

    private Vector2 m_deltaPosition = Vector2.zero;

	// Methods.

	public void OnBeginDrag(PointerEventData eventData)
	{
        // Grab offset: an object at (100,200) grabbed at (110,190) gives (-10,10), so moving the
        // pointer to (150,190) puts the object at (140,200) rather than snapping it under the
        // pointer.
        m_deltaPosition = new Vector2( transform.position.x, transform.position.y ) - eventData.position;
		OnStartMoving.SafeInvoke();
	}
	
	public void OnDrag(PointerEventData eventData)
    {
        // The Vector2 sum becomes a Vector3 with z set to 0.
        transform.position = eventData.position + m_deltaPosition;
        OnMoving.SafeInvoke();
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		OnEndMoving.SafeInvoke();
	}
}
}
