using UnityEngine;
using UnityEngine.UI;

namespace InkUI
{
    /// <summary>
    /// Creates a scrolling background effect synchronized with the ScrollView content.
    /// Scrolls the texture UV coordinates of the background material in sync with the content.
    /// Includes animation to smooth scroll changes when ScrollView content height changes.
    /// </summary>
    [RequireComponent(typeof(ScrollRect))]
    public class ScrollingBackground : MonoBehaviour
    {
        [Header("Background References")]
        [Tooltip("The RawImage component displaying the scrolling background texture")]
        [SerializeField] private RawImage backgroundRawImage;

        [Tooltip("The texture to display as background (will be tiled)")]
        [SerializeField] private Texture2D backgroundTexture;

        [Header("Scroll Settings")]
        [Tooltip("Speed multiplier for background scrolling (adjust to match text scroll feel)")]
        [SerializeField] private float scrollSpeedMultiplier = 1f;

        [Tooltip("Tiling factor for the background texture")]
        [SerializeField] private float textureTiling = 1f;

        [Tooltip("Offset applied to the UV coordinates")]
        [SerializeField] private Vector2 uvOffset = Vector2.zero;

        [Header("Animation Settings")]
        [Tooltip("Enable smooth animation when scroll content height changes")]
        [SerializeField] private bool enableAnimation = true;

        [Tooltip("Speed of the scroll animation (higher = faster)")]
        [SerializeField] private float animationSpeed = 5f;

        private ScrollRect scrollRect;
        private Material backgroundMaterial;
        private bool ownsMaterial;
        private float currentScrollPosition;
        private float targetScrollPosition;
        /// <summary>
        /// Never set true by anything shown here.
        /// </summary>
        private bool isManualScrolling;
        private RectTransform contentRectTransform;

        private void Awake()
        {
            scrollRect = GetComponent<ScrollRect>();
            if (scrollRect.content != null)
                contentRectTransform = scrollRect.content;
            
            SetupBackground();
            
            currentScrollPosition = 0f;
            // Starts just above current so the first target differs from the current position.
            targetScrollPosition = 0.001f;
            isManualScrolling = false;
        }

        /// <summary>
        /// Sets up the background image component
        /// </summary>
        private void SetupBackground()
        {
            if (backgroundRawImage == null)
            {
                Debug.LogWarning("ScrollingBackground: No RawImage assigned. Background scrolling will not work.");
                return;
            }

            if (backgroundTexture != null)
            {
                backgroundRawImage.texture = backgroundTexture;
                // Repeat wrapping lets the UV offset scroll past 1 and tile seamlessly.
                backgroundTexture.wrapMode = TextureWrapMode.Repeat;

                // Use existing material or create a new one
                if (backgroundRawImage.material == null || backgroundRawImage.material == backgroundRawImage.defaultMaterial)
                {
                    // Made here and owned by this component; OnDestroy destroys it.
                    backgroundMaterial = new Material(Shader.Find("UI/Default"));
                    ownsMaterial = true;
                    backgroundMaterial.mainTexture = backgroundTexture;
                    backgroundRawImage.material = backgroundMaterial;
                }
                else
                {
                    // A material that is already assigned is shared, so OnDestroy leaves it.
                    backgroundMaterial = backgroundRawImage.material;
                }
                
                // Apply tiling
                if (backgroundMaterial != null)
                {
                    backgroundMaterial.mainTextureScale = new Vector2(textureTiling, textureTiling);
                }
            }
        }

        /// <summary>
        /// Listens for scroll changes to update the UV offset while enabled; OnDisable stops.
        /// </summary>
        private void OnEnable()
        {
            scrollRect.onValueChanged.AddListener(OnScrollValueChanged);
        }



        /// <summary>
        /// Called when the ScrollRect value changes
        /// </summary>
        public void OnScrollValueChanged(Vector2 position)
        {
            RecalculateTargetScrollPosition();
        }

        /// <summary>
        /// Recalculates the target background UV position from the current content state.
        /// </summary>
        public void RecalculateTargetScrollPosition()
        {
            if (contentRectTransform == null || backgroundRawImage == null)
                return;
            
            float contentHeight = contentRectTransform.rect.height;
            float viewportHeight = scrollRect.viewport.rect.height;
            // Keeps the fractional part of content height over viewport height. Example: 2600 /
            // 800 = 3.25, giving 0.25.
            targetScrollPosition = contentHeight / viewportHeight % 1;
            
            // Steps down a whole unit when the target is above current so the lerp moves downward;
            // the wrap at 1 keeps the visible tiling the same.
            if (targetScrollPosition > currentScrollPosition)
            {
                targetScrollPosition--;
                
            }
            
        }

        private void Update()
        {
            if (backgroundRawImage == null || backgroundMaterial == null)
                return;
                
            // Smoothly animate the background position to match target position
            if (enableAnimation && Mathf.Abs(currentScrollPosition - targetScrollPosition) > animationSpeed * Time.deltaTime)
            {
                currentScrollPosition = Mathf.Lerp(
                    currentScrollPosition, 
                    targetScrollPosition, 
                    animationSpeed * Time.deltaTime
                );
                // Keeps the value within (-1, 1); the C# remainder takes the sign of the dividend.
                currentScrollPosition %= 1f;
                
                // Apply the UV offset
                backgroundMaterial.mainTextureOffset = new Vector2(uvOffset.x, currentScrollPosition + uvOffset.y);
            }
            else if (currentScrollPosition != targetScrollPosition)
            {
                // Without animation, or within one step of the target, the target is taken as is.
                currentScrollPosition = targetScrollPosition;
                backgroundMaterial.mainTextureOffset = new Vector2(uvOffset.x, currentScrollPosition + uvOffset.y);
            }
        }

        /// <summary>
        /// Updates the background texture at runtime
        /// </summary>
        public void SetBackgroundTexture(Texture2D newTexture)
        {
            if (newTexture == null)
                return;
                
            backgroundTexture = newTexture;
            newTexture.wrapMode = TextureWrapMode.Repeat;
            
            if (backgroundRawImage != null)
            {
                backgroundRawImage.texture = newTexture;
                if (backgroundMaterial != null)
                {
                    backgroundMaterial.mainTexture = newTexture;
                }
            }
        }

        /// <summary>
        /// Updates the scroll speed multiplier at runtime
        /// </summary>
        public void SetScrollSpeedMultiplier(float newSpeed)
        {
            // Stored only; no code shown reads this value.
            scrollSpeedMultiplier = newSpeed;
        }

        /// <summary>
        /// Enables or disables animation between background position updates
        /// </summary>
        public void SetAnimationEnabled(bool enabled)
        {
            enableAnimation = enabled;
        }

        /// <summary>
        /// Sets the animation speed
        /// </summary>
        public void SetAnimationSpeed(float newSpeed)
        {
            // Clamped so the animation cannot stall at zero or run backwards.
            animationSpeed = Mathf.Max(0.1f, newSpeed);
        }

        /// <summary>
        /// Updates the background tiling at runtime
        /// </summary>
        public void SetTextureTiling(float newTiling)
        {
            textureTiling = newTiling;
            
            if (backgroundMaterial != null)
            {
                backgroundMaterial.mainTextureScale = new Vector2(textureTiling, textureTiling);
            }
        }

        /// <summary>
        /// Removes the scroll listener that OnEnable adds.
        /// </summary>
        private void OnDisable()
        {
            if (scrollRect != null)
            {
                scrollRect.onValueChanged.RemoveListener(OnScrollValueChanged);
            }
        }

        private void OnDestroy()
        {
            // Clean up material if we created it
            if (ownsMaterial && backgroundMaterial != null && Application.isPlaying)
            {
                Destroy(backgroundMaterial);
            }
        }
    }
}
