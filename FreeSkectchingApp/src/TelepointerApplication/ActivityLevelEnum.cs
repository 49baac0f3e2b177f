/*
 * Five activity levels, from Extreme down to Zero, for heat-map units.
 */
using System.Windows.Forms;

using DiscoFramework;
using Microsoft.VisualBasic;

namespace TelepointerApplication
{
    public enum ActivityLevelEnum
    {
        Extreme,
        High,
        Medium,
        Low,
        Zero
    }
}
