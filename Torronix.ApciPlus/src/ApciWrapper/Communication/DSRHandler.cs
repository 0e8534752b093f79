/*
 * A single shared instance that answers DSR status questions, either from the Port set through
 * SetPortObject or from an override. In normal mode status calls go to the port and the last DSR
 * value read is cached. An accepted SetDsrOverride switches to override mode, where every answer
 * comes from the override flags. The "has been down" flags come in two copies, a general one and a
 * login one, and each is cleared separately when read. lDsrHandling decides whether OkToSend looks
 * at DSR at all.
 */
using System;
using System.Text;
using Torronix.ApciPlus.Communication;
using Win32;

namespace Torronix.ApciPlus.ApciWrapper.Communication
{
    class DSRHandler
    {
        private Port port;
        /// <summary>
        /// Used as the lock object around writes to the override flags.
        /// </summary>
        private CRITICAL_SECTION csDsrOverride;

        private bool isInOverrideMode;
        private bool bLastKnownDsr;
        private bool bDSRHasBeenDown;
        private bool bDSRHasBeenDownLogin;

        private bool bOverrideDSR;
        private bool bOverrideDSRHasBeenDown;
        private bool bOverrideDSRHasBeenDownLogin;

        /// <summary>
        /// Created eagerly and the constructor is private, so Instance always returns this one
        /// object.
        /// </summary>
        static DSRHandler instance = new DSRHandler();
        private int lDsrHandling;

        public static DSRHandler Instance()
        {
            return instance;
        }

        DSRHandler()
        {
            isInOverrideMode = false;
            bDSRHasBeenDown = false;
            bDSRHasBeenDownLogin = false;
            csDsrOverride = new CRITICAL_SECTION();
        }

        public void SetPortObject(Port pPort)
        {
            port = pPort;
        }

        public bool GetDsr()
        {
            if (isInOverrideMode)
                return bOverrideDSR;
            return bLastKnownDsr;
        }

        /// <summary>
        /// In override mode, a nonzero uchClear clears the reported drop only while DSR is forced
        /// on, so a forced-off state keeps reporting that DSR has been down. With no override and
        /// no port, the struct is left untouched.
        /// </summary>
        public void GetCommunicationStatus(byte uchClear, ref ApciDef.ComStatus pComStatusStruct)
        {
            if (isInOverrideMode)
            {
                pComStatusStruct.currentDsrStatus = Convert.ToByte(bOverrideDSR);
                pComStatusStruct.dsrHasBeenDown = Convert.ToByte(bOverrideDSRHasBeenDown);
                if (bOverrideDSR && Convert.ToBoolean(uchClear))
                {
                    lock (csDsrOverride)
                    {
                        bOverrideDSRHasBeenDown = false;
                    }
                }
            }
            else if (port != null)
            {
                port.InternalGetCommunicationStatus(uchClear, ref pComStatusStruct);
                bLastKnownDsr = (pComStatusStruct.currentDsrStatus == 1);
            }
        }

        /// <summary>
        /// Works like GetCommunicationStatus but always clears the login copy when override DSR is
        /// on, so the login reader and the general reader each see a drop independently.
        /// </summary>
        public void GetCommunicationStatusForLogin(ref ApciDef.ComStatus pComStatusStruct)
        {
            if (isInOverrideMode)
            {
                pComStatusStruct.currentDsrStatus = Convert.ToByte(bOverrideDSR);
                pComStatusStruct.dsrHasBeenDown = Convert.ToByte(bOverrideDSRHasBeenDownLogin);
                if (bOverrideDSR)
                {
                    lock (csDsrOverride)
                    {
                        bOverrideDSRHasBeenDownLogin = false;
                    }
                }
            }
            else if (port != null)
            {
                port.InternalGetCommunicationStatusForLogin(ref pComStatusStruct);
                bLastKnownDsr = (pComStatusStruct.currentDsrStatus == 1);
            }
        }

        /// <summary>
        /// Override mode fills fixed values and appends its text to whatever the builder already
        /// holds. Without a port, APPLICATION_ERROR is returned and the outputs stay unchanged.
        /// </summary>
        public ApciDef.ReturnCode GetReasonForNoDSR(ref uint pulReason, ref uint pulComProvider, StringBuilder pszReasonText)
        {
            if (isInOverrideMode)
            {
                pulReason = 0;
                pulComProvider = 9999;
                pszReasonText.Append("Override: Key Off");
                return ApciDef.ReturnCode.OK;
            }
            if (port != null)
            {
                return port.GetReasonForNoDSR(ref pulReason, ref pulComProvider, pszReasonText);
            }
            return ApciDef.ReturnCode.APPLICATION_ERROR;
        }

        public void SetLastKnownDsr(bool value)
        {
            bLastKnownDsr = value;
        }

        public void SetDsrHasBeenDown(bool value)
        {
            bDSRHasBeenDown = value;
        }

        public bool GetDsrHasBeenDown()
        {
            return bDSRHasBeenDown;
        }

        public void SetDsrHasBeenDownLogin(bool value)
        {
            bDSRHasBeenDownLogin = value;
        }

        public bool GetDsrHasBeenDownLogin()
        {
            return bDSRHasBeenDownLogin;
        }

        public void SetDsrHandling(int dsrHandling)
        {
            lDsrHandling = dsrHandling;
        }

        /// <summary>
        /// Per the listed modes, only value 2 makes vehicle power count as DSR.
        /// </summary>
        public bool GetTreatVehiclePowerAsDsr()
        {
            //UnknownConnectionIsForcedConnected=0,
            //VehicleConnectedAsDSR=1,
            //VehiclePowerIsTheDSR=2,
            return (lDsrHandling == 2);
        }

        /// <summary>
        /// Mode 1 allows sending regardless of DSR. Every other mode follows GetDsr, which in
        /// override mode returns the forced value.
        /// </summary>
        public bool OkToSend()
        {
            if (lDsrHandling == 1) //VehicleConnectedAsDSR
            {
                return true;
            }
            return (GetDsr());
        }


        /// <summary>
        /// A rejected password returns ACCESS_VIOLATION with no change. Value 0 leaves override
        /// mode but keeps the override flags; 1 forces DSR off and 2 forces it on; any other value
        /// gives PARAMETER_ERROR. The result is the ReturnCode cast to a byte.
        /// </summary>
        public byte SetDsrOverride(uint password, uint value)
        {
            if (PasswordOk(password))
            {
                switch (value)
                {
                    case 0: //DsrOverrideMode.DSR_OVERRIDE_OFF:
                        lock (csDsrOverride)
                        {
                            isInOverrideMode = false;
                        }
                        break;
                    case 1: //DsrOverrideMode.DSR_OVERRIDE_ON_OFF:
                        SetOverrideDsr(false);
                        break;
                    case 2: //DsrOverrideMode.DSR_OVERRIDE_ON_ON:
                        SetOverrideDsr(true);
                        break;
                    default:
                        return (byte)ApciDef.ReturnCode.PARAMETER_ERROR;
                }
                return (byte)ApciDef.ReturnCode.OK;
            }
            return (byte)ApciDef.ReturnCode.ACCESS_VIOLATION;
        }

        /// <summary>
        /// On first entry the real drop flags are copied, so drops already pending stay visible.
        /// Forcing DSR off sets both override drop flags; for example, entering with the real flag
        /// false and value false leaves both override flags true. Later calls while already in
        /// override skip the copy.
        /// </summary>
        void SetOverrideDsr(bool value)
        {
            lock (csDsrOverride)
            {
                if (!isInOverrideMode)
                {
                    bOverrideDSRHasBeenDown = bDSRHasBeenDown;
                    bOverrideDSRHasBeenDownLogin = bDSRHasBeenDownLogin;
                    isInOverrideMode = true;
                }
                bOverrideDSR = value;
                if (!bOverrideDSR)
                {
                    bOverrideDSRHasBeenDown = true;
                    bOverrideDSRHasBeenDownLogin = true;
                }
            }
        }

        bool PasswordOk(UInt32 password)
        {
            return password == 20131121;
        }

    }
}
