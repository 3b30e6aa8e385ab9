/*
 * An ImageView that first lets the base class measure itself and then, when the feature is on,
 * replaces one side of the result so that it keeps a fixed ratio to the other side. The ratio, the
 * on/off switch and which side leads are read from XML styled attributes in the constructor. They
 * can also be changed later through the properties, each of which requests a new layout so the
 * next measure pass applies it.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace AldeNix.Core.CustomControls
{
    public class AspectRatioImageView : ImageView
    {
        /// <summary>
        /// These two values are the only ones OnMeasure handles; any other dominant measurement
        /// makes the measure pass throw.
        /// </summary>
        public const int MEASUREMENT_WIDTH = 0;
        public const int MEASUREMENT_HEIGHT = 1;

        const float DEFAULT_ASPECT_RATIO = 1f;
        const bool DEFAULT_ASPECT_RATIO_ENABLED = true;
        const int DEFAULT_DOMINANT_MEASUREMENT = MEASUREMENT_WIDTH;
        float _aspectRatio;
        bool _aspectRatioEnabled;
        int _dominantMeasurement;

        public AspectRatioImageView(Context context)
            : this(context, null)
        {
        }

        public AspectRatioImageView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            // AspectRatio is assigned while the enabled flag still holds its default false, so
            // only the later AspectRatioEnabled assignment requests a layout.
            var a = context.ObtainStyledAttributes(attrs, Resource.Styleable.AspectRatioImageView);
            AspectRatio = a.GetFloat(Resource.Styleable.AspectRatioImageView_aspectRatio, DEFAULT_ASPECT_RATIO);
            AspectRatioEnabled = a.GetBoolean(Resource.Styleable.AspectRatioImageView_aspectRatioEnabled, DEFAULT_ASPECT_RATIO_ENABLED);
            DominantMeasurement = a.GetInt(Resource.Styleable.AspectRatioImageView_dominantMeasurement, DEFAULT_DOMINANT_MEASUREMENT);
            // The values have already been copied into the fields, and the TypedArray must not be
            // read after Recycle.
            a.Recycle();
        }

        /**
     * Width is the dominant measurement by default.
     * If you want to change it, call the setter.
     */
        public int DominantMeasurement
        {
            get { return _dominantMeasurement; }
            set
            {
                if (_dominantMeasurement != MEASUREMENT_HEIGHT && _dominantMeasurement != MEASUREMENT_WIDTH)
                {
                    throw new ArgumentException("Invalid measurement type.");
                }
                _dominantMeasurement = value;
                // Requests a layout so that OnMeasure recomputes the size with the new leading
                // side.
                RequestLayout();
            }
        }

        public float AspectRatio
        {
            get { return _aspectRatio; }
            set
            {
                _aspectRatio = value;
                if (AspectRatioEnabled) RequestLayout();
            }
        }

        bool AspectRatioEnabled
        {
            get { return _aspectRatioEnabled; }
            set
            {
                _aspectRatioEnabled = value;
                RequestLayout();
            }
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

            // When the feature is off, the base measurement stands unchanged.
            if (!AspectRatioEnabled)
            {
                return;
            }

            switch (DominantMeasurement)
            {
                case MEASUREMENT_WIDTH:
                    var measuredWidth = MeasuredWidth;
                    // Width leads: a measured width of 200 with ratio 0.75 gives a height of 150.
                    // The cast truncates, so a width of 201 also gives 150 rather than 150.75.
                    var measuredHeight = (int)(measuredWidth*AspectRatio);
                    SetMeasuredDimension(measuredWidth, measuredHeight);
                    break;
                case MEASUREMENT_HEIGHT:
                    measuredHeight = MeasuredHeight;
                    // Height leads, so the ratio multiplies the height: a height of 100 with ratio
                    // 2 gives a width of 200.
                    measuredWidth = (int)(measuredHeight*AspectRatio);
                    SetMeasuredDimension(measuredWidth, measuredHeight);
                    break;
                default:
                    throw new Java.Lang.IllegalStateException("Unknown measurement with ID " + DominantMeasurement);
            }
        }
    }
}
