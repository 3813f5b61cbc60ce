/*
 * Base for modal dialogs: Show instantiates a prefab loaded from Resources, and static events
 * report each dialog's creation, destruction and close clicks.
 */
using System;
using UnityEngine;

public class UIModalMessage : UIPanelBase
{	
	public static Action<UIModalMessage> EventModalMessageShown;	
	public static Action<UIModalMessage> EventModalMessageHidden;

    public static Action<UIModalMessage> EventModalMessageCloseButtonClicked;

	public static UIModalMessage Show(string messagePrefabName)
	{
        UIModalMessage messagePrefab = Resources.Load<UIModalMessage>("Prefabs/UI/ModalMessages/" + messagePrefabName);

        return Instantiate(messagePrefab);
	}

	protected virtual void Awake()
	{
		// Awake runs during Instantiate, so this fires before Show returns and before any subclass
		// Init.
		EventModalMessageShown.SafeInvoke(this);
	}

	protected virtual void OnDestroy()
	{
		EventModalMessageHidden.SafeInvoke(this);
	}

	#region interface callbacks

	public virtual void OnCloseButtonClick()
	{
		EventModalMessageCloseButtonClicked.SafeInvoke(this);
    }

	#endregion
}
