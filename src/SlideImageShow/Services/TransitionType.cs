/*
 * Lists every transition effect, grouped by regions into fades, movement, curtains, wipes, covers
 * and stencil patterns. Members carry implicit values in declaration order, starting with
 * CrossFade at 0. Inserting or reordering members therefore shifts the numbers of all later ones.
 */
namespace SlideImageShow.Services
{
    public enum TransitionType
    {
        #region FADING EFFEKTE
        /// <summary>
        /// Value 0, so it is the default of any unset TransitionType, such as
        /// AppSettings.Transition.
        /// </summary>
        CrossFade,
        #endregion FADING EFFEKTE

        #region BEWEGUNG (SLIDING / SCROLLING)
        SlideLeftIn, SlideRightIn, ScrollUpIn, ScrollDownIn,
        SlideLeftOut, SlideRightOut, ScrollUpOut, ScrollDownOut,
        Zoom, ZoomIn, ZoomOut, ZoomInOut,
        RotateZoomCenter, RotateZoomLeftCornerUp, RotateZoomLeftCornerDown,
        RotateZoomRightCornerUp, RotateZoomRightCornerDown,
        #endregion BEWEGUNG (SLIDING / SCROLLING)

        #region VORHÄNGE (DRAPERIEN)
        SplitHorizontalInward, SplitVerticalInward, SplitHorizontalOutward,
        SplitVerticalOutward, SplitQuadrantInward, SplitQuadrantOutward,
        #endregion VORHÄNGE (DRAPERIEN)

        #region WIPES
        WipeDown, WipeRight, WipeUp, WipeLeft,
        #endregion WIPES

        #region BEDECKEN (COVER)
        CoverFromRight, CoverFromLeft, CoverFromTop, CoverFromBottom,
        SlideFromTopLeft, SlideFromTopRight, SlideFromBottomLeft, SlideFromBottomRight,
        #endregion BEDECKEN (COVER)

        #region SCHABLONEN
        Pixelate, BarnDoor,
        FadeToColor, FadeToBackground, ClockWipe, Iris,
        PixelateZoom, PixelateHorizontal, PixelateVertical,
        BlindsHorizontalSlideOut, BlindsVerticalSlideOut, BlindsHorizontalSlideIn,
        BlindsVerticalSlideIn, BlindsHorizontalFlip, BlindsVerticalFlip,
        /// <summary>
        /// As the last member, CheckerboardSequential has the highest numeric value.
        /// </summary>
        CheckerboardRandom, CheckerboardSequential
        #endregion SCHABLONEN
    }
}
