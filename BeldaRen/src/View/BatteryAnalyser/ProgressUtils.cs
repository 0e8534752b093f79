namespace BeldaRen.CommonUtility
{
    /// <summary>
    /// Sizes for the battery gauge: the gauge is laid out on a design canvas of 1000 × 1000 units,
    /// which setDevice maps onto the pixels of the surface being painted. The gauge track sweeps
    /// 260 degrees.
    /// </summary>
    public class ProgressUtils
    {
        private const float DesignSize = 1000f;
        private const int FullSweepAngle = 260;

        private int deviceHeight;
        private int deviceWidth;

        public void setDevice(int height, int width)
        {
            deviceHeight = height;
            deviceWidth = width;
        }

        public float getFactoredHeight(int value)
        {
            return value * deviceHeight / DesignSize;
        }

        public float getFactoredWidth(int value)
        {
            return value * deviceWidth / DesignSize;
        }

        /// <summary>
        /// The part of the full sweep that progress makes of goal.
        /// </summary>
        public int getSweepAngle(int goal, int progress)
        {
            return FullSweepAngle * progress / goal;
        }
    }
}
