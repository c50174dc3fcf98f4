/*
 * Drives a download progress view. Each item-complete callback eases a circular fill image toward
 * the given fraction and shows the new fill as a percentage label. Setup only writes a log line.
 */
using Elrenex.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Elrenex.Core.Log;

namespace Elrenex.Core.Downloader
{
    public class UIDownloading : UIController
    {
        [SerializeField] Image _imgCircularProgress;
        [SerializeField] TextMeshProUGUI _txtProcessPercent;

        public async void OnDownloadCompleteItem(float percent)
        {
            if (_imgCircularProgress != null)
            {
                // Moves the current fill a tenth of the way toward the target.
                // Example: fill 0.2, percent 1 gives 0.28.
                _imgCircularProgress.fillAmount = UnityEngine.Mathf.Lerp(_imgCircularProgress.fillAmount, percent, 0.1f);
                // The label shows the eased fill rather than the target value passed in, so the
                // text catches up gradually along with the image.
                float percentage = _imgCircularProgress.fillAmount * 100;
                // The custom format keeps at most two decimals and drops trailing zeros, so 28.456
                // prints as "28.46%". The label is only touched when the image is assigned.
                _txtProcessPercent.SetText(string.Format("{0:##.##}%", percentage));
            }
        }
        
        public override void Setup()
        {
            LogHelper.Log("UIDownloading Setup");
        }
    }
}
