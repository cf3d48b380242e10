/*
 * Runs a two-stage job that appends a device's firmware version to its serial number, paced by two
 * one-shot System.Threading.Timer instances. AppendFirmwareVersionToSerialNumber first waits,
 * polling every 100 ms, until no USB device with the given DFU product id is attached, and then
 * arms the detection timer. In its first state, each detection tick looks for the normal-mode
 * device, records its version and switches it into firmware-update mode. In its second state, each
 * tick waits for the DFU-mode device and then writes the serial number through PsKeyApi. Every
 * terminal outcome disposes the active timer and is reported once through ProgressChanged, so
 * handlers can run on thread-pool threads.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using BluecorePsKeyApi;
using ChildDeviceScannerInterface;
using FirmwareUpdateApi;
using UsbDeviceScanner;

namespace FenteVel
{
    class CsrSerialNumberModifier
    {
        /// <summary>
        /// Detection gives up on the 21st consecutive miss. At 3 s per poll, the normal-mode stage
        /// therefore waits about 63 s (about 210 s when model.UsbOta selects 10 s), and the DFU
        /// stage waits about 63 s.
        /// </summary>
        private const int MAX_DEVICE_DETECTION_RETRIES = 20;
        /// <summary>
        /// The 21st sighting of the DFU product id ends the wait with DeviceAlreadyInDfuMode, about
        /// 2 s (20 waits of 100 ms) after the first call.
        /// </summary>
        private const int MAX_NORMAL_MODE_DETECTION_RETRIES = 20;

        /// <summary>
        /// Shared by both detection states. It is reset to zero when the timer is first armed and
        /// again after the switch into DFU mode, so each stage gets its own 20 retries.
        /// </summary>
        private int deviceDetectionRetryCount;
        private int normalModeDetectionRetryCount;
        private Model model;
        private int dfuModePid;
        /// <summary>
        /// Built in the normal-mode stage and read by ChangeSerialNumber in the DFU stage, so it is
        /// only meaningful once a normal-mode device has been found.
        /// </summary>
        private string serialNumberAppendix;

        public delegate void ProgressHandler(ProgressStatus status);
        public event ProgressHandler ProgressChanged;

        public enum ProgressStatus
        {
            NormalModeDeviceDetectionTimeout,
            DeviceAlreadyInDfuMode,
            EnterDfuModeFailed,
            DetectingDeviceInDfuMode,
            DfuModeDeviceDetectionTimeout,
            Completed,
            Failed
        }

        private enum InternalState
        {
            DetectingDeviceInNormalMode,
            DetectingDeviceInDfuMode
        }

        /// <summary>
        /// Starts in DetectingDeviceInNormalMode and only advances after EnterFwUpdateMode returns
        /// without throwing.
        /// </summary>
        private InternalState currentState;
        /// <summary>
        /// Both timers are created without a due time, so nothing fires until Change arms them.
        /// Every Change here passes Timeout.Infinite as the period, so each arm fires once and the
        /// callback must re-arm it.
        /// </summary>
        private readonly Timer deviceDetectionTimer;
        private readonly Timer normalModeDetectionTimer;

        public CsrSerialNumberModifier(Model model)
        {
            this.model = model;
            deviceDetectionTimer = new Timer(DeviceDetectionTimerTick);
            normalModeDetectionTimer = new Timer(NormalModeDetectionTimerTick);
            currentState = InternalState.DetectingDeviceInNormalMode;
        }

        /// <summary>
        /// Serves both as the entry point and as the 100 ms retry callback. Normal-mode detection
        /// starts only when no attached device of the vendor reports dfuModePid, with the first
        /// poll after 10 s for USB OTA models and 3 s otherwise.
        /// </summary>
        public void AppendFirmwareVersionToSerialNumber(int dfuModePid)
        {
            this.dfuModePid = dfuModePid;

            var devices = UsbDeviceScanner.UsbDeviceScanner.GetAttachedUsbDevices(UsbDeviceScanner.UsbDeviceScanner.FenlarioVendorId);
            if (devices.Any(p => p.ProductId == dfuModePid))
            {
                // Device is still in DFU mode after timeout waiting for normal mode to be detected.
                if (++normalModeDetectionRetryCount > MAX_NORMAL_MODE_DETECTION_RETRIES)
                {
                    normalModeDetectionTimer.Dispose();
                    if (ProgressChanged != null)
                    {
                        ProgressChanged(ProgressStatus.DeviceAlreadyInDfuMode);
                    }
                }
                else
                {
                    Trace.WriteLine("CsrSerialNumberModifier: Device is still in DFU mode. Restart retry timer.");
                    normalModeDetectionTimer.Change(100, Timeout.Infinite);
                }
            }
            else
            {
                // The 100 ms wait is over, so its timer is released before the detection timer
                // takes over.
                normalModeDetectionTimer.Dispose();
                Trace.WriteLine("CsrSerialNumberModifier: Starting device detection timer");
                deviceDetectionRetryCount = 0;
                deviceDetectionTimer.Change(model.UsbOta ? 10000 : 3000, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Timer callback for both stages. While driver installation is in progress, it re-checks
        /// every 2 s without counting a retry.
        /// </summary>
        private void DeviceDetectionTimerTick(object state)
        {
            if (UsbUtilities.IsDriverInstallationInProgress())
            {
                Trace.WriteLine("CsrSerialNumberModifier: Driver installation is in progress");
                deviceDetectionTimer.Change(2000, Timeout.Infinite);
                return;
            }

            switch (currentState)
            {
                case InternalState.DetectingDeviceInNormalMode:
                    var foundDevices = new System.Collections.Generic.List<FwuDevice>();
                    var foundRecoverableDevices = new System.Collections.Generic.List<RecoverableDevice>();
                    var foundChildDevices = new System.Collections.Generic.List<ChildDeviceInfo>();
                    FwuDevice dfuModeDevice = null;

                    // Only the first device whose firmware-update product id equals dfuModePid is
                    // kept. Every other FwuDevice is disposed immediately, and the kept one is
                    // disposed after the switch attempt.
                    model.GetAvailableDevices(foundDevices, foundRecoverableDevices, foundChildDevices);
                    foreach (var availableDevice in foundDevices)
                    {
                        if (null == dfuModeDevice && availableDevice.FirmwareUpdateModeProductId == dfuModePid)
                        {
                            dfuModeDevice = availableDevice;
                        }
                        else
                        {
                            availableDevice.Dispose();
                        }
                    }

                    if (dfuModeDevice == null)
                    {
                        if (++deviceDetectionRetryCount > MAX_DEVICE_DETECTION_RETRIES)
                        {
                            deviceDetectionTimer.Dispose();
                            if (ProgressChanged != null)
                            {
                                ProgressChanged(ProgressStatus.NormalModeDeviceDetectionTimeout);
                            }
                        }
                        else
                        {
                            deviceDetectionTimer.Change(model.UsbOta ? 10000 : 3000, Timeout.Infinite);
                        }
                    }
                    else
                    {
                        try
                        {
                            // Each component becomes at least two upper-case hex digits. For
                            // example, 1.4.10 gives "01040A", while 1.4.3900 gives "0104F3C"
                            // because 3900 needs three digits.
                            serialNumberAppendix = string.Format("{0:X02}{1:X02}{2:X02}",
                                                                 dfuModeDevice.FirmwareVersion.Major,
                                                                 dfuModeDevice.FirmwareVersion.Minor,
                                                                 dfuModeDevice.FirmwareVersion.Build);

                            // The appendix is read before the switch. currentState only moves to
                            // the DFU stage if EnterFwUpdateMode does not throw.
                            dfuModeDevice.EnterFwUpdateMode();
                            currentState = InternalState.DetectingDeviceInDfuMode;

                            if (ProgressChanged != null)
                            {
                                ProgressChanged(ProgressStatus.DetectingDeviceInDfuMode);
                            }
                            deviceDetectionRetryCount = 0;
                            deviceDetectionTimer.Change(3000, Timeout.Infinite);
                        }
                        catch (Exception e1)
                        {
                            Trace.WriteLine("EnterFwUpdateMode exception: " + e1.Message);
                            deviceDetectionTimer.Dispose();
                            if (ProgressChanged != null)
                            {
                                ProgressChanged(ProgressStatus.EnterDfuModeFailed);
                            }
                        }
                        // Runs after both the success and the failure path, so the device handle
                        // is released either way.
                        dfuModeDevice.Dispose();
                    }
                    break;
                case InternalState.DetectingDeviceInDfuMode:
                    var devices = UsbDeviceScanner.UsbDeviceScanner.GetAttachedUsbDevices(UsbDeviceScanner.UsbDeviceScanner.FenlarioVendorId);
                    // Any attached device of the vendor reporting dfuModePid counts as the
                    // switched device. The timer is disposed before the write so that no new tick
                    // is scheduled during it.
                    if (devices.Any(p => p.ProductId == dfuModePid))
                    {
                        deviceDetectionTimer.Dispose();
                        if (ChangeSerialNumber())
                        {
                            if (ProgressChanged != null)
                            {
                                ProgressChanged(ProgressStatus.Completed);
                            }
                        }
                        else
                        {
                            if (ProgressChanged != null)
                            {
                                ProgressChanged(ProgressStatus.Failed);
                            }
                        }
                    }
                    else
                    {
                        if (++deviceDetectionRetryCount > MAX_DEVICE_DETECTION_RETRIES)
                        {
                            deviceDetectionTimer.Dispose();
                            if (ProgressChanged != null)
                            {
                                ProgressChanged(ProgressStatus.DfuModeDeviceDetectionTimeout);
                            }
                        }
                        else
                        {
                            deviceDetectionTimer.Change(3000, Timeout.Infinite);
                        }
                    }
                    break;
            }
        }

        private void NormalModeDetectionTimerTick(object state)
        {
            AppendFirmwareVersionToSerialNumber(dfuModePid);
        }

        /// <summary>
        /// Returns true only for ReturnCodeSuccess. Any other code, or a thrown exception (which is
        /// logged), gives false and leads to the Failed status.
        /// </summary>
        private bool ChangeSerialNumber()
        {
            Trace.WriteLine("Updating serial number");
            try
            {
                var psKeyApi = new PsKeyApi();
                var returnCode = psKeyApi.UpdateSerialNumber(serialNumberAppendix);
                if (returnCode == ReturnCode.ReturnCodeSuccess)
                {
                    Trace.WriteLine("Serial number updated");
                    return true;
                }
            }
            catch (Exception e)
            {
            	Trace.WriteLine("PsKeyApi exception: " + e.Message);
            }
            
            return false;
        }
    }
}
