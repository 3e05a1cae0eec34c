/*
 * Runs a list of KxTweenItems on one GameObject in order, one tween at a time. Play starts the
 * item at index, chaining that tween to TweenComplete. TweenComplete stops the tween, fires the
 * item's callback, advances index and calls Play again. Once index passes the end, Complete stops
 * everything, resets index to 0 and fires the sequence callback, which may call Play to loop, as
 * the cursor blink in MessageBoxBehaviour does. Destroy sets isComplete, which TweenComplete
 * checks before advancing.
 */
using UnityEngine;
using System.Collections.Generic;
using KxTween;

public class KxTweenSequence{
	
	public GameObject target;
	public System.Action onComplete;
	
	public List<KxTweenItem> listKxTweenItems = new List<KxTweenItem>();
	public bool isComplete=false;
	
	public KxTweenItem currentKxTweenItem;
	public KxTween.Tween currentKxTween;
	
	/// <summary>
	/// Position of the item being played; Complete resets it but Destroy does not, so Play after
	/// Destroy resumes at the same item.
	/// </summary>
	public int index=0;
	
	public KxTweenSequence( GameObject theTarget, System.Action onCompleteHandler = null){
		
		target = theTarget;
		onComplete = onCompleteHandler;
	}
	
	public void Add( float theDuration, KxTweenItem.KXTWEENITEM_TYPE theType, Vector3 theVector3Target, Color theColor, float theDelayTime, Easings theEasing, System.Action<KxTweenSequence> onCompleteHandler=null ){
		
		listKxTweenItems.Add( new KxTweenItem(theDuration,theType,theVector3Target,theColor,theDelayTime,theEasing,onCompleteHandler) );	
	}
	
		
	/// <summary>
	/// Stops the running tween and marks the sequence finished without firing onComplete and
	/// without touching index.
	/// </summary>
	public void Destroy(){
		
		if (currentKxTween!=null){
			currentKxTween.Stop();
			currentKxTween=null;
		}
		isComplete = true;
	}
	
	/// <summary>
	/// Index is reset before the callback runs, so a callback that calls Play restarts from the
	/// first item.
	/// </summary>
	public void Complete(){
		
		Destroy();
		
		index=0;
		
		if (onComplete!=null){
			onComplete();
		}
	}
	
	public void Play(){
		
		// A replay (or a restart after Destroy) runs again until it completes or is destroyed.
		isComplete = false;
		
		// With an empty list, Count 0 makes Play call Complete at once, so onComplete fires
		// synchronously inside Play.
		if (index >= listKxTweenItems.Count){
			Complete();
			return;	
		}
		
		currentKxTweenItem = listKxTweenItems[index];
		
		switch (currentKxTweenItem.tweenItemType){
			
			case KxTweenItem.KXTWEENITEM_TYPE.POSITION:
		
				currentKxTween= KxTween.TweenXYZ.Add(target,currentKxTweenItem.duration,currentKxTweenItem.vector3Target).Delay(currentKxTweenItem.delayTarget)
					.Then(TweenComplete);
				
				
				if (currentKxTween!=null){
					currentKxTween.Easing =  currentKxTweenItem.easingType;
				}
				else{
				
					return;	
				}
		
		
				break;
			case KxTweenItem.KXTWEENITEM_TYPE.SCALE:
		
				currentKxTween= KxTween.TweenSXYZ.Add(target,currentKxTweenItem.duration,currentKxTweenItem.vector3Target).Delay(currentKxTweenItem.delayTarget)
					.Then(TweenComplete);
				
				
				if (currentKxTween!=null){
					currentKxTween.Easing =  currentKxTweenItem.easingType;
				}
				else{
					return;	
				}
						
				break;

			case KxTweenItem.KXTWEENITEM_TYPE.SPRITECOLOR:
			
				currentKxTween= KxTween.TweenTKSpriteCA.Add(target,currentKxTweenItem.duration,currentKxTweenItem.colorTarget).Delay(currentKxTweenItem.delayTarget)
					.Then(TweenComplete);
				
				if (currentKxTween!=null){
					currentKxTween.Easing =  currentKxTweenItem.easingType;
				}
				else{
				
					return;	
				}
				
				break;

			case KxTweenItem.KXTWEENITEM_TYPE.TEXTCOLOR:

				currentKxTween= KxTween.TweenTKTextCA.Add(target,currentKxTweenItem.duration,currentKxTweenItem.colorTarget).Delay(currentKxTweenItem.delayTarget)
				.Then(TweenComplete);
			
			
				if (currentKxTween!=null){
					currentKxTween.Easing =  currentKxTweenItem.easingType;
				}
				else{
				
					return;	
				}
				break;
			
			case KxTweenItem.KXTWEENITEM_TYPE.ROTATION:
		
				currentKxTween= KxTween.TweenRXYZ.Add(target,currentKxTweenItem.duration,currentKxTweenItem.vector3Target).Delay(currentKxTweenItem.delayTarget)
					.Then(TweenComplete);
				
				if (currentKxTween!=null){
					currentKxTween.Easing =  currentKxTweenItem.easingType;
				}
				else{
				
					return;	
				}
		
				break;
			
			case KxTweenItem.KXTWEENITEM_TYPE.WAIT:
				
			
				break;
					
		}
	}
	
	/// <summary>
	/// Reached through Then when the current tween ends; the tween is stopped and cleared first so
	/// a later Destroy has nothing left to stop.
	/// </summary>
	public void TweenComplete(){
		
		if (currentKxTween!=null){
			currentKxTween.Stop();
			currentKxTween=null;
		}
		
		if (currentKxTweenItem != null) {
				
			if (currentKxTweenItem.onComplete != null) {
					
				currentKxTweenItem.onComplete(this);
			}
		}
		
		// A callback that destroyed the sequence ends it here.
		if (isComplete){
			return;
		}
		
		// The next item starts within this same call; after the last item, Play hits the end check
		// and completes the sequence.
		index=index+1;
		Play();
		
	}
	
	
}
