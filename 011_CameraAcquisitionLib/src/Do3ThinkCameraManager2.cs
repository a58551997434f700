using System;

using System.Linq;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using VALMETROCameraCLR;
using VALMETRO.NET.SDK;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;


namespace CameraAcquisitionLib
{
    public class Do3ThinkCameraManager2 : IDisposable
    {
        enum Compilazione { Debug, Stage, Release }

        private static ulong SecondsToUlong(float value)
        {
            return value > 0 ? (ulong)(value * 10000000f) : 0;
        }

        private static float UlongToSeconds(ulong value)
        {

            return (value / 10000000f);
        }

        private Compilazione _compilazioneAttuale
        {
            get
            {
                Compilazione comp = Compilazione.Release;
#if DEBUG
                comp = Compilazione.Debug;
#endif

#if STAGE
                comp = Compilazione.Stage;
#endif
                return comp;
            }
        }


        private float CurrentCPUusage
        {
            get
            {
                if (_cpuCounter == null)
                    _cpuCounter = new PerformanceCounter("Process", "% Processor Time", _currentProcess.ProcessName);
                var cpuUsage = _cpuCounter.NextValue() / Environment.ProcessorCount;
                Console.WriteLine($"process CPU {cpuUsage}%");
                return cpuUsage;
            }
        }


        private static byte[] rawImageData;

        Process _currentProcess = null;
        bool _threadTriggerState = true;
        int _cameraID = -1;
        int _devicesTotalNumbers = 0;
        string _cameraSerialID = "";
        BeldaRelCameraTYPE _cameraSelectedVersion = BeldaRelCameraTYPE.NONE;
        int _maxCameraConnectionAttempts = int.MaxValue;

        bool _init = false;

        tDSCameraDevInfo[] _deviceList = new tDSCameraDevInfo[10];

        valmetroCamera.DelegateProc _callback;

        ulong stepExp = SecondsToUlong(0.01f);

        PerformanceCounter _cpuCounter = null;

        Action _moveROICallback = null;
        public BeldaRelCameraTYPE CAMERA_TYPE_FOUND => _cameraTypeFound;


        public BeldaRelCameraTYPE_ToUse CAMERA_TYPE_TOBEUSED => _cameraTypeToBeUsed;

        BeldaRelCameraTYPE _cameraTypeFound = BeldaRelCameraTYPE.NONE;
        BeldaRelCameraTYPE_ToUse _cameraTypeToBeUsed = BeldaRelCameraTYPE_ToUse.NONE;
        int _cameraConnectionAttempts = 0;
        public string CameraSerialID => _cameraSerialID;

        public int CameraConnectionAttempts => _cameraConnectionAttempts;

        bool _isHighBrightness = true;


        bool _isCameraPresent = false;


        bool _isAcquiring = false;

        ulong _totalFrames = 0;

        int _deltaTSampling = 43;
        bool _autoTSampling = true;
        IntPtr _pictureBoxHandle = IntPtr.Zero;

        double _fps = 0;
        uint _fpsReducer = 2;

        tDSCameraDevInfo _deviceInfoSelected;

        public bool IsCameraPresent => _isCameraPresent;
        public bool IsAcquiring => _isAcquiring;
        public ulong TotalFrames => _totalFrames;
        public uint DeltaTSampling { get => (uint)_deltaTSampling; set => _deltaTSampling = value > 0 ? (int)value : 43; }
        public bool AutoTSampling { get => _autoTSampling; set => _autoTSampling = value; }

        public IntPtr PictureBoxHandle
        {
            get
            {
                return _pictureBoxHandle;
            }

            set
            {
                _pictureBoxHandle = value;
            }
        }

        public double FPS
        {
            get
            {
                return Math.Round(_fps, 2);
            }
        }

        public uint FPSReducer { get => _fpsReducer; set => _fpsReducer = value > 0 ? value : 1; }

        tDSROISize _roi = new tDSROISize();

        public Rectangle ROI
        {
            get
            {
                return new Rectangle(_roi.iHOffset, _roi.iVOffset, _roi.iWidth, _roi.iHeight);
            }
        }

        bool _holdROI = false;
        public bool HoldROI { get => _holdROI; set => _holdROI = value; }
        int _heightROI = 200;
        public int HeightROI
        {
            get { return _heightROI; }
            set
            {
                if (_isCameraPresent)
                    if (value > 0 && value < _cameraCapabilities.sImageSizeRange.iHeightMax)
                    {
                        _heightROI = value;
                        _updateRoi();
                    }
            }
        }


        int _verticalOffsetROI = 0;

        public int VerticalOffsetROI
        {
            get { return _verticalOffsetROI; }
            set
            {
                if (_isCameraPresent)
                {
                    var tolerance = _cameraSelectedVersion == BeldaRelCameraTYPE.VERSION_1 ? 0 : _cameraCapabilities.sImageSizeRange.iHeightMax;
                    if (value >= 0 && value + _heightROI <= _cameraCapabilities.sImageSizeRange.iHeightMax)
                    {
                        _verticalOffsetROI = value;
                        _updateRoi();
                    }
                }
            }
        }

        int _horizontalOffsetROI = 81;

        public int HorizontalOffsetROI
        {
            get { return _horizontalOffsetROI; }
            set
            {
                if (_isCameraPresent)
                    if (value > 0 && value < _cameraCapabilities.sImageSizeRange.iWidthMax)
                    {
                        _horizontalOffsetROI = value;
                        _updateRoi();
                    }
            }
        }



        byte _sharpness = 7;

        public byte Sharpness
        {
            get
            {
                return _sharpness;
            }
            set
            {
                _sharpness = value;
                valmetroCamera.CameraSetEdgeGain(_cameraID, _sharpness);
                valmetroCamera.CameraSetEdgeEnhance(_cameraID, false);
            }
        }

        public byte[] TargetBoundaries = new byte[2];
        public byte Target
        {
            get
            {
                byte gain = 0;
                valmetroCamera.CameraGetAeTarget(_cameraID, ref gain);
                return gain;
            }
            set
            {
                byte min = TargetBoundaries[0];
                byte max = TargetBoundaries[1];
                byte toApply = value < min ? min : value > max ? max : value;
                valmetroCamera.CameraSetAeTarget(_cameraID, toApply);
            }
        }

        Size _acquisitionFrameSize = new Size(1920, 1080);
        public Size AcquisitionFrameSize => _isCameraPresent ? new Size(_cameraCapabilities.sImageSizeRange.iWidthMax, _cameraCapabilities.sImageSizeRange.iHeightMax) : Size.Empty;

        Action<BeldaRelRawCameraFrame> _beldaRelNewFrameAnalyzerCallBack = null;
        public Action<BeldaRelRawCameraFrame> BeldaRelNewFrameAnalyzerCallBack { get => _beldaRelNewFrameAnalyzerCallBack; set => _beldaRelNewFrameAnalyzerCallBack = value; }

        ulong _maxExposure = ulong.MaxValue;
        float _maxExposureFloat = float.MaxValue;
        public float MaxEsposure { get => _maxExposureFloat; set { _maxExposureFloat = value; _maxExposure = (ulong)(_maxExposureFloat * 10000000f); } }

        ulong _startExposure = SecondsToUlong(0.04f);
        ulong _exposure = SecondsToUlong(0.04f);
        public ulong Exposure => _exposure;

        bool _exposureAutoAdapt = true;
        public bool ExposureAutoAdapt { get => _exposureAutoAdapt; set => _exposureAutoAdapt = value; }

        bool _changeROI = false;

        tDSCameraCapability _cameraCapabilities;

        ulong _lastTimestamp = 0;
        long _realFramesNumber = 0;

        public Do3ThinkCameraManager2(BeldaRelCameraTYPE_ToUse typeOfCamera = BeldaRelCameraTYPE_ToUse.NONE)
        {
            _cameraTypeToBeUsed = typeOfCamera;

            _initCostruttore();

        }

        public Do3ThinkCameraManager2(string CameraSerialID, BeldaRelCameraTYPE_ToUse typeOfCamera = BeldaRelCameraTYPE_ToUse.NONE)
        {
            _cameraTypeToBeUsed = typeOfCamera;
            if (CameraSerialID != "")
                _cameraSerialID = CameraSerialID;
            _initCostruttore();

        }

        private void _initCostruttore()
        {
            _writeLineOnConsole("Check Camera Presence");

            _createGrayPaletteForFrame();

            _currentProcess = Process.GetCurrentProcess();

            _currentProcess.PriorityClass = CameraManagerSettings.CurrentProcessPriority;
            _currentProcess.PriorityBoostEnabled = true;


            Task taskSlot = new Task(() =>
            {
                _threadCheckPresenzaCamera();
            });
            taskSlot.Start();


        }


        public bool ToggleCamera()
        {
            emDSCameraStatus status = emDSCameraStatus.OK;
            try
            {
                if (_isCameraPresent && !_isAcquiring)
                {
                    //start all
                    if (_cameraID == -1)
                    {
                        _callback = _snapThreadCallback;
                        status = valmetroCamera.CameraInit(_callback, _deviceInfoSelected.acFriendlyName, _pictureBoxHandle, ref _cameraID);
                        if (status != emDSCameraStatus.OK)
                        {
                            _cameraID = -1;
                            return false;
                        }
                    }


                    Byte[] SerialID = new Byte[32];
                    Int32 readedPointer = 0;
                    status = valmetroCamera.CameraReadSN(_cameraID, 2/*Product SN*/, SerialID, SerialID.Length, ref readedPointer);
                    _cameraSerialID = new ASCIIEncoding().GetString(SerialID);

                    status = valmetroCamera.CameraGetCapability(_cameraID, ref _cameraCapabilities);

                    //Setting Target borders
                    if (_cameraSelectedVersion == BeldaRelCameraTYPE.VERSION_1)
                        TargetBoundaries = new Byte[] { 20, 200 };
                    else if (_cameraSelectedVersion == BeldaRelCameraTYPE.VERSION_2)
                        TargetBoundaries = new Byte[] { 1, 255 };

                    //setto esposizione
                    _setCameraExposureSettings_DEFAULT();

                    //avvio camera
                    status = valmetroCamera.CameraSetTriggerMode(_cameraID, 0);


                    status = valmetroCamera.CameraPlay(_cameraID);


                    _setImageConfigurations_DEFAULT();


                    _verticalOffsetROI = _cameraCapabilities.sImageSizeRange.iHeightMax / 2 - _heightROI / 2;

                    _roi.iHeight = _heightROI;
                    _roi.iWidth = _cameraCapabilities.sImageSizeRange.iWidthMax - _horizontalOffsetROI;
                    _roi.iHOffset = _horizontalOffsetROI;
                    _roi.iVOffset = _verticalOffsetROI;

                    //bool setta l'ROI orizzontalmnet centrato in base alla posizone
                    status = valmetroCamera.CameraSetImageSize(_cameraID, true, _roi.iHOffset, _roi.iVOffset, _roi.iWidth, _roi.iHeight, false);

                    _init = true;
                    _isAcquiring = true;




                }
                else if (_isCameraPresent && _isAcquiring)
                {
                    _isAcquiring = false;
                    _threadTriggerState = false;
                    Thread.Sleep(500);
                    //stop all
                    status = valmetroCamera.CameraPause(_cameraID);
                }


                return true;
            }
            catch
            {
                return false;
            }

        }


        public bool ChangeExposure(bool Up)
        {
            if (_exposureAutoAdapt)
                return false;


            var status = emDSCameraStatus.OK;



            ulong exp = 0;
            ulong maxExp = 0;
            ulong minExp = 0;
            valmetroCamera.CameraGetExpTimeForTrig(_cameraID, ref exp, ref maxExp, ref minExp);

            bool res = false;
            if (_maxExposure < ulong.MaxValue)
                maxExp = _maxExposure;


            if (Up)
            {
                res = (exp + stepExp < maxExp);
                _exposure = exp + stepExp < maxExp ? exp + stepExp : exp;
            }
            else
            {
                res = (exp > stepExp && (minExp - exp - stepExp > minExp));
                _exposure = exp > stepExp && (minExp - exp - stepExp > minExp) ? exp - stepExp : exp;
            }

            status = valmetroCamera.CameraSetExpTimeForTrig(_cameraID, _exposure);
            _setStrobeTrigger(_exposure);
            return status == emDSCameraStatus.OK && res;
        }



        public bool SetImageConfigurations_DARK(bool isOutdoor = false)
        {
            emDSCameraStatus status;
            Byte cam_aeTarget = _isHighBrightness ? (Byte)60 : isOutdoor ? (Byte)20 : (Byte)90;

            status = valmetroCamera.CameraSetAeTarget(_cameraID, cam_aeTarget);

            float expo = 0.02f;
            ulong cam_expoTime = _isHighBrightness ? SecondsToUlong(expo) : isOutdoor ? SecondsToUlong(expo) : _startExposure;
            status = valmetroCamera.CameraSetExposureTime(_cameraID, cam_expoTime);

            Byte cam_gamma = 40;
            status = valmetroCamera.CameraSetGammaState(_cameraID, true);
            status = valmetroCamera.CameraSetGamma(_cameraID, cam_gamma);

            status = valmetroCamera.CameraSetContrastState(_cameraID, true);
            status = valmetroCamera.CameraSetContrast(_cameraID, 200);


            status = valmetroCamera.CameraSetEdgeEnhance(_cameraID, true);
            _sharpness = 0;
            status = valmetroCamera.CameraSetEdgeGain(_cameraID, _sharpness);

            status = valmetroCamera.CameraSetBlackLevelState(_cameraID, true);
            status = valmetroCamera.CameraSetBlackLevel(_cameraID, -10, -10, -10, 0);

            return true;
        }

        public bool SetImageConfigurations_BRIGHT()
        {
            emDSCameraStatus status = valmetroCamera.CameraSetAeTarget(_cameraID, 120);
            status = valmetroCamera.CameraSetBlackLevelState(_cameraID, true);
            status = valmetroCamera.CameraSetBlackLevel(_cameraID, -50, -50, -50, 0);

            status = valmetroCamera.CameraSetBlackLevelState(_cameraID, true);

            return true;
        }


        public bool SetGPIO(int number, bool on)
        {
            if (on)
                return _setGPIOHigh(number) == emDSCameraStatus.OK;

            else
                return _setGPIOLow(number) == emDSCameraStatus.OK;

        }

        public bool SetCentralROI(Action callback = null)
        {
            _moveROICallback = callback;
            _verticalOffsetROI = _cameraCapabilities.sImageSizeRange.iHeightMax / 2 - _heightROI / 2;

            _roi.iHeight = _heightROI;
            _roi.iWidth = _cameraCapabilities.sImageSizeRange.iWidthMax - _horizontalOffsetROI;
            _roi.iHOffset = _horizontalOffsetROI;
            _roi.iVOffset = _verticalOffsetROI;

            _updateRoi();
            return true;
        }

        public bool SetLowerROI(Action callback = null)
        {
            _moveROICallback = callback;
            _verticalOffsetROI = 0;

            _roi.iHeight = _heightROI;
            _roi.iWidth = _cameraCapabilities.sImageSizeRange.iWidthMax - _horizontalOffsetROI;
            _roi.iHOffset = _horizontalOffsetROI;
            _roi.iVOffset = _verticalOffsetROI;

            _updateRoi();

            return true;
        }
        public bool SetUpperROI(Action callback = null)
        {
            _moveROICallback = callback;
            _verticalOffsetROI = _cameraCapabilities.sImageSizeRange.iHeightMax - _heightROI;

            _roi.iHeight = _heightROI;
            _roi.iWidth = _cameraCapabilities.sImageSizeRange.iWidthMax - _horizontalOffsetROI;
            _roi.iHOffset = _horizontalOffsetROI;
            _roi.iVOffset = _verticalOffsetROI;

            _updateRoi();
            return true;
        }
        public bool ResetROI(Action callback = null)
        {
            _moveROICallback = callback;
            _resetRoi();
            return true;
        }

        public bool SetCameraSN(string psw, string SN)
        {
            bool res = false;
            if (psw == "password")
                if (SN != null && SN.Length == 32)
                    if (_cameraID != -1)
                    {
                        Byte[] byteSN = new Byte[32];
                        int readedPointer = 0;
                        byteSN = System.Text.Encoding.Default.GetBytes(SN);
                        res = valmetroCamera.CameraReadSN(_cameraID, 2, byteSN, byteSN.Length, ref readedPointer) == emDSCameraStatus.OK;
                    }
            return res;
        }

        void _threadTrigger()
        {
            emDSCameraStatus status = emDSCameraStatus.OK;
            _threadTriggerState = true;
            while (_threadTriggerState)
            {
                if (_cameraID != -1)
                {
                    if (_changeROI && !_holdROI)
                    {
                        bool holdROIval = _holdROI;
                        _holdROI = true;
                        _changeROI = false;

                        valmetroCamera.CameraSetImageSizeForTrig(_cameraID, true, _roi.iHOffset, _roi.iVOffset, _roi.iWidth, _roi.iHeight);
                        _holdROI = holdROIval;

                        if (_moveROICallback != null)
                        {
                            _moveROICallback();
                            _moveROICallback = null;
                        }
                    }
                    else
                    {
                        status = valmetroCamera.CameraTrigger(_cameraID);


                        if (_autoTSampling)
                            if (_totalFrames % 40 == 0)
                            {
                                var cpUusage = CurrentCPUusage;

                                if (cpUusage > 0) //answer not null
                                {
                                    int temp = 0;

                                    if (cpUusage > 15)
                                    {
                                        _deltaTSampling = (temp = _deltaTSampling + 3) <= 45 ? temp : _deltaTSampling;

                                    }
                                    else
                                    {
                                        _deltaTSampling = ((temp = _deltaTSampling - 3) >= 15) ? temp : _deltaTSampling;
                                    }

                                }
                            }
                    }


                }



                Thread.Sleep(_deltaTSampling);
            }

        }

        unsafe public int _snapThreadCallback(int m_iCam, IntPtr pbyBuffer, ref tDSFrameInfo sFrInfo)
        {

            Thread.CurrentThread.Priority = CameraManagerSettings.ThreadElaborationPriority;
            _realFramesNumber++;
            if (_fpsReducer != 1)
                if (_realFramesNumber % _fpsReducer != 0) //for taking only one frame
                {
                    return 0;
                }


            if (_init)
            {
                if (sFrInfo.uiTimeStamp > _lastTimestamp)
                {
                    _fps = 1000000.0 / (sFrInfo.uiTimeStamp - _lastTimestamp);
                    _lastTimestamp = sFrInfo.uiTimeStamp;

                }
            }

            tDSFrameInfo sFrInfoTemp = sFrInfo;
            int length = (int)sFrInfoTemp.uBytes;
            IntPtr isPTR = valmetroCamera.CameraISP(m_iCam, pbyBuffer, ref sFrInfoTemp);

            //inverto pixels

            if (rawImageData == null || rawImageData.Length != length)
                rawImageData = new byte[length];

            fixed (byte* bsPointer = rawImageData)
            {
                var isPointer = (byte*)isPTR.ToPointer();
                for (int i = 0; i < length; i++)
                {
                    byte* pbsLocation = bsPointer + i;

                    byte* pisLocation = (isPointer + (length - 1 - i) * 3);


                    *(pbsLocation) = *(pisLocation);
                }
            }
            Rectangle frameROI = new Rectangle((int)sFrInfoTemp.uHOff, (int)sFrInfoTemp.uVOff, (int)sFrInfoTemp.uiWidth, (int)sFrInfoTemp.uiHeight);
            Size realSize = new Size(_cameraCapabilities.sImageSizeRange.iWidthMax, _cameraCapabilities.sImageSizeRange.iHeightMax);


            using (BeldaRelRawCameraFrame imgToShow = new BeldaRelRawCameraFrame(rawImageData, _lastTimestamp, frameROI.Size, realSize, frameROI, pbyBuffer + rawImageData.Length, IntPtr.Zero, CameraFrameSource.DO3THINK, Technology.DARK))
            {
                _beldaRelNewFrameAnalyzerCallBack(imgToShow);
            }
            _totalFrames++;

            return 0;
        }


        private emDSCameraStatus _setStrobeTrigger(ulong newExp)
        {
            var conf = _cameraCapabilities.pTriggerDesc;

            int iPolar = 0;

            uint uiStrobeWidth = 0;
            uint uiStrobeDelayTmr6 = 0;

            return valmetroCamera.CameraSetStrobePulse(_cameraID, iPolar, uiStrobeWidth, uiStrobeDelayTmr6);


        }


        private void _threadCheckPresenzaCamera()
        {

            //prova a connetterti 
            //se non ci riesce riprova dopo 1 secondo
            do
            {
                if (_cameraConnectionAttempts > 0)
                    Thread.Sleep(1000);
                try
                {
                    _checkPresenzaCamera();
                }
                catch (Exception excp)
                {
                    string s = excp.Message;
                }

                _cameraConnectionAttempts++;

            } while (!_isCameraPresent && _cameraConnectionAttempts < _maxCameraConnectionAttempts);

        }

        void _checkPresenzaCamera()
        {

            var status = emDSCameraStatus.OK;

            status = valmetroCamera.CameraGetDevList(ref _deviceList, ref _devicesTotalNumbers);


            if (_devicesTotalNumbers > 0)
                //se la prima camera disponibile
                if (status == emDSCameraStatus.OK)
                {
                    int _index = 0;

                    var cameras = _deviceList.Where(d => d.acDevFileName != null).ToArray();
                    var types = new BeldaRelCameraTYPE[cameras.Length];

                    for (int i = 0; i < cameras.Length; i++)
                    {
                        types[i] = _getCameraType(cameras[i]);
                    }
                    int v1Index = Array.FindIndex(types, p => p == BeldaRelCameraTYPE.VERSION_1);
                    int v2Index = Array.FindIndex(types, p => p == BeldaRelCameraTYPE.VERSION_2);

                    if (_cameraTypeToBeUsed == BeldaRelCameraTYPE_ToUse.NONE)
                        _index = v2Index == -1 ? v1Index : v2Index;
                    else if (_cameraTypeToBeUsed == BeldaRelCameraTYPE_ToUse.VERSION_1 && v1Index >= 0)
                        _index = v1Index;
                    else if (_cameraTypeToBeUsed == BeldaRelCameraTYPE_ToUse.VERSION_2 && v2Index >= 0)
                        _index = v2Index;

                    _cameraTypeFound = !(v1Index == -1 || v2Index == -1) ? BeldaRelCameraTYPE.NONE : v1Index != -1 ? BeldaRelCameraTYPE.VERSION_1 : BeldaRelCameraTYPE.VERSION_2;

                    _cameraSelectedVersion = types[_index];


                    bool connectionEstablished = true;
                    _deviceInfoSelected = _deviceList[_index];

                    if (_cameraSerialID != "")
                    {
                        var _tempDevInfo = _deviceList.ToList().Where(c => c.acProductSeries == _cameraSerialID).ToArray();
                        if (_tempDevInfo.Length == 1)
                        {
                            _deviceInfoSelected = _tempDevInfo[0];
                        }
                        else
                        {
                            connectionEstablished = false;
                        }
                    }


                    if (connectionEstablished)
                    {
                        _isCameraPresent = true;
                        _writeLineOnConsole("Camera Found: " + _deviceInfoSelected.acFriendlyName);
                    }
                }
        }

        void _updateRoi()
        {
            if (!_changeROI && !_holdROI)
            {
                Task task = new Task(() =>
                {

                    bool bCurValue = true;


                    valmetroCamera.CameraGetImageSize(_cameraID, ref bCurValue, ref _roi.iHOffset, ref _roi.iVOffset, ref _roi.iWidth, ref _roi.iHeight, false);

                    _roi.iHeight = _heightROI;
                    _roi.iVOffset = _verticalOffsetROI;
                    _roi.iWidth = _cameraCapabilities.sImageSizeRange.iWidthMax - _horizontalOffsetROI;
                    _roi.iHOffset = _horizontalOffsetROI;

                    valmetroCamera.CameraSetImageSize(_cameraID, true, _roi.iHOffset, _roi.iVOffset, _roi.iWidth, _roi.iHeight, false);
                    Action cb = _moveROICallback;
                    _moveROICallback = null;
                    cb?.Invoke();

                });

                task.Start();
            }

        }

        void _resetRoi()
        {
            if (!_changeROI && !_holdROI)
            {
                Task task = new Task(() =>
                {

                    bool bCurValue = true;


                    valmetroCamera.CameraGetImageSize(_cameraID, ref bCurValue, ref _roi.iHOffset, ref _roi.iVOffset, ref _roi.iWidth, ref _roi.iHeight, false);

                    _verticalOffsetROI = 0;

                    _roi.iHeight = _cameraCapabilities.sImageSizeRange.iHeightMax;
                    _roi.iWidth = _cameraCapabilities.sImageSizeRange.iWidthMax - _horizontalOffsetROI;
                    _roi.iHOffset = _horizontalOffsetROI;
                    _roi.iVOffset = _verticalOffsetROI;

                    valmetroCamera.CameraSetImageSize(_cameraID, true, _roi.iHOffset, _roi.iVOffset, _roi.iWidth, _roi.iHeight, false);
                    Action cb = _moveROICallback;
                    _moveROICallback = null;
                    cb?.Invoke();

                });

                task.Start();
            }

        }

        private bool _setCameraExposureSettings_DEFAULT()
        {
            emDSCameraStatus status;

            status = valmetroCamera.CameraSetAeMode(_cameraID, 2);

            status = valmetroCamera.CameraSetGamma(_cameraID, 100);
            status = valmetroCamera.CameraSetGammaState(_cameraID, false);
            status = valmetroCamera.CameraSetExposureTime(_cameraID, _startExposure);
            status = valmetroCamera.CameraSetAeState(_cameraID, true);

            status = valmetroCamera.CameraSetStrobePulse(_cameraID, 1, 0, 0);
            status = valmetroCamera.CameraSetStrobeOutStateEx(_cameraID, false);

            int ROIWidth = _roi.iWidth / 5;
            int ROIHeight = _roi.iHeight / 4;
            status = valmetroCamera.CameraSetAEWindow(_cameraID, ROIWidth, ROIHeight, ROIWidth * 3, _roi.iHeight - ROIHeight);


            SetGPIO(0, true);

            status = valmetroCamera.CameraSetMediaType(_cameraID, emDSDataType.HDSDC_DATA_RGB24);

            status = valmetroCamera.CameraSetMirror(_cameraID, emDSMirrorDirection.MIRROR_DIRECTION_HORIZONTAL, false);

            return true;
        }

        private bool _setImageConfigurations_DEFAULT()
        {
            emDSCameraStatus status = valmetroCamera.CameraSetAntiFlick(_cameraID, false);

            status = valmetroCamera.CameraSetGammaState(_cameraID, false);


            status = valmetroCamera.CameraSetContrastState(_cameraID, true);
            status = valmetroCamera.CameraSetContrast(_cameraID, 120);


            if (_cameraSelectedVersion == BeldaRelCameraTYPE.VERSION_2)
            {
                status = valmetroCamera.CameraSetMirror(_cameraID, emDSMirrorDirection.MIRROR_DIRECTION_VERTICAL, true);
            }



            //Change first value if BAYER appears
            int bayerValue = _cameraSelectedVersion == BeldaRelCameraTYPE.VERSION_1 ? 1 : 1;

            status = valmetroCamera.CameraSetBayertoRGBType(_cameraID, bayerValue); //1 for military type, 0 for daheng windows type

            status = valmetroCamera.CameraSetBlackLevelState(_cameraID, false);

            status = valmetroCamera.CameraSetNoiseReductionState(_cameraID, true);
            int noisyValue = _cameraSelectedVersion == BeldaRelCameraTYPE.VERSION_1 ? 100 : 0;
            status = valmetroCamera.CameraSetNoiseReductionGain(_cameraID, noisyValue);

            status = valmetroCamera.CameraSetEdgeEnhance(_cameraID, true);
            _sharpness = _cameraSelectedVersion == BeldaRelCameraTYPE.VERSION_1 ? (byte)100 : (byte)99;
            status = valmetroCamera.CameraSetEdgeGain(_cameraID, _sharpness);


            return SetImageConfigurations_DARK();

        }



        emDSCameraStatus _setGPIOHigh(int number)
        {

            if (number >= 0 && number <= 2)
            {
                var status = emDSCameraStatus.OK;

                UInt16 GPIOvalue = 0;

                if (emDSCameraStatus.OK == valmetroCamera.CameraGetUserGPIOOut(_cameraID, ref GPIOvalue))
                {
                    if (number == 0)
                    {
                        GPIOvalue = (UInt16)(GPIOvalue & 254);
                    }

                    else if (number == 1)
                    {
                        GPIOvalue = (UInt16)(GPIOvalue & 253);
                    }

                    else if (number == 2)
                    {
                        GPIOvalue = (UInt16)(GPIOvalue & 251);
                    }


                }

                return valmetroCamera.CameraSetUserGPIOOut(_cameraID, GPIOvalue);
            }
            else
                return (emDSCameraStatus)(-1000 - 1);
        }

        emDSCameraStatus _setGPIOLow(int number)
        {

            if (number >= 0 && number <= 2)
            {
                var status = emDSCameraStatus.OK;

                UInt16 GPIOvalue = 0;

                if (emDSCameraStatus.OK == valmetroCamera.CameraGetUserGPIOOut(_cameraID, ref GPIOvalue))
                {
                    if (number == 0)
                    {
                        GPIOvalue = (UInt16)(GPIOvalue | 1);

                    }

                    else if (number == 1)
                    {
                        GPIOvalue = (UInt16)(GPIOvalue | 2);
                    }

                    else if (number == 2)
                    {
                        GPIOvalue = (UInt16)(GPIOvalue | 4);
                    }


                }

                return valmetroCamera.CameraSetUserGPIOOut(_cameraID, GPIOvalue);
            }
            else
                return (emDSCameraStatus)(-1000 - 1);
        }


        BeldaRelCameraTYPE _getCameraType(tDSCameraDevInfo deviceInfo)
        {
            var type = BeldaRelCameraTYPE.NONE;

            if (deviceInfo.acProductSeries.Contains("M2S130M"))
            {
                type = BeldaRelCameraTYPE.VERSION_2;
            }
            else if (deviceInfo.acProductSeries.Contains("CFM130M"))
            {
                type = BeldaRelCameraTYPE.VERSION_1;
            }

            return type;

        }


        private void _createGrayPaletteForFrame()
        {
            Bitmap bitmap = new Bitmap(1, 1, PixelFormat.Format8bppIndexed);
            ColorPalette newPalette = bitmap.Palette;

            Color[] entries = newPalette.Entries;
            for (int i = 0; i < 256; i++)
            {
                entries[i] = Color.FromArgb(i, i, i);
            }

            _grayPalette = newPalette;
        }


        void _writeLineOnConsole(string Text)
        {
            if (_compilazioneAttuale != Compilazione.Release)
                Console.WriteLine(Text);
        }

        ColorPalette _grayPalette;
        public ColorPalette GrayPalette => _grayPalette;

        void IDisposable.Dispose()
        {
            // Stops the connection retries and the trigger thread, then releases the camera and
            // the CPU counter.
            _maxCameraConnectionAttempts = 0;
            _threadTriggerState = false;
            if (_cameraID != -1)
            {
                valmetroCamera.CameraUnInit(_cameraID);
                _cameraID = -1;
            }
            _cpuCounter?.Dispose();
        }
    }
}
