/*
 * Forwards slider changes to the SolarOperation found among its parents at Start, and does nothing
 * if none was found. The value argument is ignored because OnSliderValueChanged reads
 * SolarOperation's own slider field.
 */
using Assets.Scripts.Lib;

namespace Assets.Scripts.SolarSimulation
{
    public class SolarSlider : SliderBase
    {
        private SolarOperation solarOperation;

        private void Start()
        {
            solarOperation = GetComponentInParent<SolarOperation>();
        }

        public void OnValueChanged(float val)
        {
            if (solarOperation != null)
            {
                solarOperation.OnSliderValueChanged();
            }
        }
    }
}
