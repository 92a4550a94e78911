using System;
using Calleno.OpenCNC;
using NUnit.Framework;

namespace Calleno.Tests
{
    /// <summary>
    /// The kernel at power-on, before any program reads it: the parameters of a three-axis machine (X, Y,
    /// Z on drives 1 to 3, in axis group 1, with absolute encoders) at 0.001 mm, in metric mode (G71).
    /// </summary>
    [SetUpFixture]
    public class DevicePowerOn
    {
        [OneTimeSetUp]
        public void PowerOn()
        {
            Cnc.Param[17] = 2;
            for (int i = 0; i < 3; i++)
            {
                Cnc.Param[21 + i] = i + 1;
                Cnc.Param[321 + i] = (i + 1) * 100;
                Cnc.Param[701 + i] = 1;
                Cnc.Param[201 + i] = 3;
            }
            Cnc.State[76] = 71;
            // CALLENO_FENU=8: the controller with eight function keys (CncFenu.xml), as CI's second pass runs CncMon's jobs
            if (Environment.GetEnvironmentVariable("CALLENO_FENU") == "8")
                Cnc.Param[3205] = 1;
        }
    }
}
