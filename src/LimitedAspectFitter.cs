/*
 * Stretches its RectTransform over the parent, then trims width or height so the area's aspect
 * ratio stays within maxAspect, registering the driven properties with a tracker that is cleared
 * on disable. Recalculation runs on start, enable and dimension changes; the layout callbacks are
 * empty.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class LimitedAspectFitter: MonoBehaviour,ILayoutSelfController {
	public float maxAspect=2f;
	public bool avoidIPhoneXHome;

	private DrivenRectTransformTracker tracker;
	private Rect parentSize;

	private void Start(){
		UpdateSize();
	}
	
	private void OnEnable(){
		UpdateSize();
	}
	
	private void OnDisable(){
		tracker.Clear();
	}
	
	private void OnRectTransformDimensionsChange(){
		UpdateSize();
	}

	public void SetLayoutHorizontal(){
	}

	public void SetLayoutVertical(){
	}

	private void UpdateSize(){
		tracker.Clear();
		tracker.Add(this,transform as RectTransform,DrivenTransformProperties.SizeDelta|DrivenTransformProperties.AnchorMin|DrivenTransformProperties.AnchorMax|DrivenTransformProperties.AnchoredPosition);
		RectTransform parentRect=transform.parent as RectTransform;
		// A cached parent rect skips repeat work; a maxAspect under 1 leaves the layout untouched.
		if(parentRect==null || parentRect.rect==parentSize || maxAspect<1){ return; }
		parentSize=parentRect.rect;
		Vector2 deltaSize=Vector2.zero;
		// A 2400x1000 parent with maxAspect 2 gives deltaSize.x = -400, trimming the width to
		// 2000.
		if(parentSize.width>maxAspect*parentSize.height){
			deltaSize.x=maxAspect*parentSize.height-parentSize.width;
		}
		if(parentSize.height>maxAspect*parentSize.width){
			deltaSize.y=maxAspect*parentSize.width-parentSize.height;
		}
		RectTransform rectTrans=transform as RectTransform;
		if(rectTrans==null){ return; }
		rectTrans.anchorMin=Vector2.zero;
		rectTrans.anchorMax=Vector2.one;
		rectTrans.anchoredPosition=Vector2.zero;
		rectTrans.sizeDelta=deltaSize;
		// In landscape, lifts the bottom anchor to 6% of the parent height.
		if(avoidIPhoneXHome && UIUtils.IsIPhoneX() && parentSize.width>parentSize.height){
			rectTrans.anchorMin=Vector2.up*0.06f;
		}
	}
}
