/*
 * Renders a two-colour horizontal gradient into a runtime texture shown on an Image, and recolours
 * it whenever a Slider's value changes by blending between entries of a colour list. Start builds
 * the texture and sprite, remembers the label text and hooks the slider. OnEnable starts a
 * coroutine that appends cycling dots to the label until the slider reaches 1, and OnDisable stops
 * it and restores the text. OnDestroy unhooks the slider and destroys the texture and sprite it
 * created. A context-menu test drives the slider from 0 to 1 over a set duration.
 */
using System.Collections;
using System.Collections.Generic;
using Elrenex.Core.Log;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TORREBEX.UI.Features.Common
{
    public class LoadingBarGradient : MonoBehaviour
    {
        [Header("LoadingBar Settings")]
        [SerializeField] private List<GradiantColorSetting> colorList = new();
        /// <summary>
        /// Texture size in pixels; the colour only varies along x, so every row of a column is
        /// identical.
        /// </summary>
        [SerializeField] private int width = 256;
        [SerializeField] private int height = 1;
        
        [Header("UI Components")]
        [SerializeField] private Image image;
        [SerializeField] private Slider slider;
        [SerializeField] private TextMeshProUGUI txtLoadingProgress;
        /// <summary>
        /// Seconds the test coroutine takes to fill the slider.
        /// </summary>
        [SerializeField] private float duration;

        private const float DotSpeed = 0.5f;
        private Texture2D _gradientTexture;
        private float _timer;
        private Coroutine _loadingCoroutine;
        private Color _left;
        private Color _right;
        /// <summary>
        /// Label text without dots, restored when the dot animation ends or the component is
        /// disabled.
        /// </summary>
        private string _loadingText;

        private void Start()
        {
            SetupGradiantGraphic();
            _loadingText = txtLoadingProgress?.text;
            slider?.onValueChanged.AddListener(UpdateGradiant);
        }

        private void OnEnable()
        {
            if (txtLoadingProgress == null)
            {
                return;
            }
            // OnEnable runs before Start, so on the first enable AnimateDots fills in _loadingText
            // itself.
            StartCoroutine(AnimateDots());
        }

        private void OnDisable()
        {
            StopAllCoroutines();
            if (txtLoadingProgress?.text != null)
            {
                txtLoadingProgress.text = _loadingText;
            }
        }

        private void OnDestroy()
        {
            slider?.onValueChanged.RemoveListener(UpdateGradiant);
            // Giải phóng texture
            if (_gradientTexture != null)
            {
                Destroy(_gradientTexture);
                _gradientTexture = null;
            }

            // Đảm bảo sprite không còn tham chiếu đến texture
            if (image != null && image.sprite != null)
            {
                var oldSprite = image.sprite;
                image.sprite = null;
                Destroy(oldSprite);
            }
        }

        /// <summary>
        /// Builds the texture only once; later calls leave the existing texture and sprite in
        /// place.
        /// </summary>
        private void SetupGradiantGraphic()
        {
            if (_gradientTexture != null)
            {
                return;
            }

            // Clamp wrap keeps bilinear filtering from blending the last column into the first.
            _gradientTexture = new Texture2D(width, height, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };

            var sprite = Sprite.Create(_gradientTexture, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));

            if (image)
            {
                image.sprite = sprite;
            }
        }

        [ContextMenu("TestLoadingBar")]
        public void TestLoadingBar()
        {
            if (_loadingCoroutine != null)
            {
                StopCoroutine(_loadingCoroutine);
            }
            // Restarts the fill from zero if a test is already running.
            _loadingCoroutine = StartCoroutine(LoadingBarTestCoroutine(duration));
        }
        
        private IEnumerator LoadingBarTestCoroutine(float duration)
        {
            if (slider == null)
            {
                LogHelper.LogWarning("Slider is not assigned in the LoadingBarController.");
                yield break;
            }
            var elapsedTime = 0f;

            while (elapsedTime < duration)
            {
                elapsedTime += Time.deltaTime;
                // Each value change fires the slider listener, so the gradient updates on every
                // frame of the test.
                slider.value = Mathf.Clamp01(elapsedTime / duration);
                yield return null;
            }

            slider.value = 1f;
        }

        public void UpdateGradiant(float value)
        {
            value = Mathf.Clamp01(value);
            int totalGradiant = colorList.Count - 1;
            float gradiantIndex = 1f / (totalGradiant);
            // Splits 0..1 into Count-1 equal segments. With three entries each segment is 0.5, so
            // value 0.75 gives startIndex 1 and t 0.5. Value 1 gives (int)2, which is clamped to 1
            // with t 1, landing exactly on the last entry.
            var startIndex = Mathf.Min((int)(value / gradiantIndex), totalGradiant - 1);
            float t = (value - (startIndex * gradiantIndex)) / gradiantIndex;
            if (startIndex + 1 >= colorList.Count)
            {
                _right = colorList[startIndex].start;
                _left = colorList[startIndex].end;
            }
            else
            {
                Color startColor = colorList[startIndex].start;
                Color nextStartColor = colorList[startIndex + 1].start;
                Color startColorStart = colorList[startIndex].end;
                Color nextStartColorStart = colorList[startIndex + 1].end;
            
                // Start colours feed the right edge and end colours feed the left edge, each
                // blended toward the next entry by t.
                _right = Color.Lerp(startColor, nextStartColor, t);
                _left = Color.Lerp(startColorStart, nextStartColorStart, t);
            }
        
            ApplyGradient(_right, _left);
        }

        private void ApplyGradient(Color right, Color left)
        {
            if (_gradientTexture == null)
            {
                SetupGradiantGraphic();
            }

            // Column x blends from left at x 0 to right at x width-1; with width 256, column 128
            // is about halfway between them.
            for (var x = 0; x < width; x++)
            {
                // Level đề biểu diễn gradiant bắt đầu
                var levelColor = Color.Lerp(left, right, (float)x / (width - 1));
                for (int y = 0; y < height; y++)
                {
                    _gradientTexture.SetPixel(x, y, levelColor);
                }
            }

            // Uploads the changed pixels to the GPU; without this call the Image keeps showing the
            // old colours.
            _gradientTexture.Apply();
        }

        private IEnumerator AnimateDots()
        {
            int dotCount = 0;
            _loadingText ??= txtLoadingProgress.text;
            // Loops until the slider is full, then restores the plain label.
            while (slider.value < 1)
            {
                txtLoadingProgress.text = _loadingText + new string('.', dotCount);
                // Cycles through 0, 1, 2 and 3 dots, one step every DotSpeed seconds.
                dotCount = (dotCount + 1) % 4;
                yield return new WaitForSeconds(DotSpeed);
            }

            txtLoadingProgress.text = _loadingText;
        }

        [System.Serializable]
        public class GradiantColorSetting
        {
            public Color start;
            public Color end;
        }
    }

}
