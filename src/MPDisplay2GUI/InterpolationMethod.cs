namespace MPDisplay2.MPDisplay2GUI
{
        /// <summary>
        /// Recognized time period types.
        /// </summary>
        public enum InterpolationMethod { Linear = 0, Accleration, Deceleration, EaseInEaseOut };
}
