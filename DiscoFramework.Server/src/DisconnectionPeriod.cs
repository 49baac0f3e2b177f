/*
 * Groups seven named double constants: four ST values from 0.01 to 10 and three LT values from 30
 * to 300.
 */
namespace DiscoFramework
{
    public class DisconnectionPeriod
    {
        public  const double DisconnectionPeriod_ST1 = 0.01;
        public const double DisconnectionPeriod_ST2 = 1.0;
        public const double DisconnectionPeriod_ST3 = 5.0;
        public const double DisconnectionPeriod_ST4 = 10.0;
        public const double DisconnectionPeriod_LT1 = 30.0;
        public const double DisconnectionPeriod_LT2 = 60.0;
        public const double DisconnectionPeriod_LT3 = 300.0;
    }
    
}
