/*
 * Holds one step of a KxTweenSequence: the kind of property to tween, a target value, a duration,
 * a delay before the tween starts, an easing and a callback that receives the owning sequence when
 * the step ends. KxTweenSequence reads colorTarget for the two colour kinds and vector3Target for
 * position, scale and rotation.
 */
using UnityEngine;
using KxTween;

	public class KxTweenItem{
	
	public float duration = 0.0f;
	
	public Easings easingType = Linear.EaseNone;
	public KXTWEENITEM_TYPE tweenItemType = KXTWEENITEM_TYPE.POSITION;
	public Vector3 vector3Target = Vector3.zero;
	public Color colorTarget = Color.white;
	
	public float delayTarget = 0.0f;
	
	
	public System.Action<KxTweenSequence> onComplete;
	
	public enum KXTWEENITEM_TYPE{
		POSITION = 1,
		SCALE = 2,
		SPRITECOLOR = 3,
		TEXTCOLOR = 4,
		ROTATION = 5,
		/// <summary>
		/// For WAIT, KxTweenSequence starts no tween and reads no target.
		/// </summary>
		WAIT = 6,
	}
	
	public KxTweenItem( float theDuration, KXTWEENITEM_TYPE theType, Vector3 theVector3Target, Color theColor, float theDelayTime, Easings theEasing, System.Action<KxTweenSequence> onCompleteHandler ){
		
		duration = theDuration;
		
		tweenItemType = theType;
		vector3Target = theVector3Target;
		colorTarget = theColor;

		easingType = theEasing;
		
		delayTarget = theDelayTime;
		
		onComplete = onCompleteHandler;
	}
	
	
}
