using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public partial class gameController : MonoBehaviour {

        #region Tap Event

        /// <summary>
        /// 卡牌长按提示
        /// </summary>
        /// <param name="gesture"></param>
        private void OnLongPress(LongPressGesture gesture)
		{
			
				if (ObscuredPrefs.GetString("gameMode") == "tutorial" && canAdvancedTutorial && tutorialStep == 32)
				{
					if (gesture.State == GestureRecognitionState.Ended)
					{
						tutorialStep = 33;
						cardHoldOn = gesture.Selection;

						 if (cardHoldOn.GetComponent<cardData>().specialCard)
						{
							CreateToolTip();
						}
					}
				}
				else if (canTap&&gesture.State == GestureRecognitionState.Ended&&ObscuredPrefs.GetString("gameMode") != "tutorial")
				{
                    cardHoldOn = gesture.Selection;

                    if (cardHoldOn && cardHoldOn.GetComponent<cardData>() && cardHoldOn.GetComponent<cardData>().specialCard)
					{
						CreateToolTip();
					}
				}
		}

		private void OnFingerDown(FingerDownEvent e)
		{
			if (e.Selection && e.Selection.gameObject.tag == "card" && e.Selection.gameObject.GetComponent<cardData>().specialCard)
				this.gameObject.GetComponent<DragRecognizer>().MoveTolerance = 0.3f;           
		}

        #endregion
}
