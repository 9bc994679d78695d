/*
 * Extends the UI button with a repeating long-press event. Pressing fires onLongPress and
 * onPointerDown at once. Update fires onLongPress again after LONG_PRESS_INTERVAL seconds, then
 * every LONG_PRESS_REPEAT seconds while the press lasts. Release, pointer exit or disabling resets
 * all press state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class ButtonEx : Button {

	// longPress
	public float LONG_PRESS_INTERVAL = 0.5f;

	public float LONG_PRESS_REPEAT = 0.2f;

	public float PressedSec { get; private set; }

	private float longPressInterval = 0.0f;
	private long longPressTimes = 0;
	private bool pressed;

	// pointerDown ... drag を継続的に行う場合、必要になる
	public UnityEvent onPointerDown = new UnityEvent();

	// onLongPress
	public UnityEvent onLongPress = new UnityEvent();

	// Update
	void Update () {

		if(pressed){
			// An interval of zero means no press is being timed. With 0.5 and 0.2, onLongPress
			// fires on press, then at about 0.5 s, 0.7 s, 0.9 s and so on.
			if( longPressInterval > 0.0f){
				longPressInterval -= Time.deltaTime;
				if(longPressInterval <= 0.0f){
					longPressInterval = LONG_PRESS_REPEAT;
					longPressTimes++;
					onLongPress.Invoke();
				}
			}

			// PressedSec only starts counting after the first repeated fire, so it leaves out the
			// initial interval.
			if(longPressTimes > 0){
				PressedSec += Time.deltaTime;
			}
		}
	}

	public override void OnPointerDown(PointerEventData eventData)
	{
		base.OnPointerDown(eventData);
		
		pressed = true;
		longPressInterval = LONG_PRESS_INTERVAL;
		longPressTimes = 0;
		onLongPress.Invoke();   // 初回押した時に、実施しておく

		onPointerDown.Invoke();
	}

	public override void OnPointerUp(PointerEventData eventData)
	{
		base.OnPointerUp(eventData);

		abortLongPress();
	}

	public override void OnPointerExit(PointerEventData eventData)
	{
		base.OnPointerExit(eventData); 

		abortLongPress();
	}

	void OnDisable()
	{
		base.OnDisable();

		abortLongPress();
	}

	void abortLongPress()
	{
		pressed = false;
		longPressInterval = 0.0f;
		longPressTimes = 0;
		PressedSec = 0f;
	}
}
