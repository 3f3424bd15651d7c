/*
 * A single tab in the inventory tab row. SetTab records the tab id and turns on the one child
 * graphic that matches the state. Clicks and item drops are sent by message up the hierarchy,
 * carrying the tab id, to whichever ancestor handles TabClicked or ItemDraggedToTab.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InvTab : MonoBehaviour, IPointerClickHandler, IDropHandler
{
    public GameObject passiveTab;
    public GameObject activeTab;
    public GameObject addNewTab;
    public GameObject passRuneTab;
    public GameObject actRuneTab;
    public GameObject passSuppTab;
    public GameObject actSuppTab;

    [HideInInspector]
    public int tabId;
    [HideInInspector]
    public State state;

    public enum State { Passive, Active, AddNew, PassRune, ActRune, PassSupp, ActSupp }

    public void SetTab(int tabId, State state)
    {
        this.tabId = tabId;
        // The child graphics switch only when the state changes; tabId is updated on every call.
        if (this.state != state)
        {
            this.state = state;
            passiveTab.SetActive(state == State.Passive);
            activeTab.SetActive(state == State.Active);
            addNewTab.SetActive(state == State.AddNew);
            passRuneTab.SetActive(state == State.PassRune);
            actRuneTab.SetActive(state == State.ActRune);
            passSuppTab.SetActive(state == State.PassSupp);
            actSuppTab.SetActive(state == State.ActSupp);
        }
    }

    public void OnPointerClick(PointerEventData data)
    {
        SendMessageUpwards("TabClicked", tabId, SendMessageOptions.DontRequireReceiver);
    }

    public void OnDrop(PointerEventData data)
    {
        ItemImage img = ItemImage.dragItemImage;
        if (img == null)            // shouldn't happen as dragging is only way to generate these events
        {
            return;
        }
        // Only real bag tabs accept drops; add-new, rune and supplies tabs ignore them.
        if(state != State.Active && state != State.Passive)
        {
            return;
        }

        ItemSlot slot = ItemImage.dragFromSlot;
        if (slot != null)
        {
            // x carries the dragged slot's packed id and y the tab id, which the receiver uses as
            // the destination bag.
            SendMessageUpwards("ItemDraggedToTab", new Vector2(slot.slotId, tabId), SendMessageOptions.DontRequireReceiver);
        }
    }
}
