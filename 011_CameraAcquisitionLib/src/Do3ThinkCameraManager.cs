using VALMETROCameraCLR;
using VALMETRO.NET.SDK;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CameraAcquisitionLib
{
    /// <summary>
    /// Classe di supporto per comunicare con la videocamera del casco
    /// </summary>
    public class Do3ThinkCameraManager : IDisposable
    {
        /// <summary>
        /// Enum della configurazione di compilazione
        /// </summary>
        internal enum Compilazione
        {
            Debug,
            Stage,
            Release
        }

        private Process _currentProcess = null;
        /// <summary>
        /// Abilita o disabilita il thread di trigger
        /// </summary>
        private Boolean _threadTriggerState = true;

        private int _cameraID = -1;
        private int _devicesTotalNumbers = 0;

        /// <summary>
        /// Stringaq che contine il modello della vodeocamera
        /// </summary>
        private string _cameraSerialID = "";

        private int _maxCameraConnectionAttempts = int.MaxValue;

        /// <summary>
        /// Callback di acquisizione passata alla libreria della videocamera
        /// </summary>
        private valmetroCamera.DelegateProc _callback;

        /// <summary>
        /// Dispositivo selezionato tra quelli trovati
        /// </summary>
        private tDSCameraDevInfo _deviceInfoSelected;

        /// <summary>
        /// Caratteristiche della videocamera
        /// </summary>
        private tDSCameraCapability _cameraCapabilities;

        /// <summary>
        /// Metodo statico di classe per trasformare i secondi in valori della videocamera
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static ulong SecondsToUlong(float value) => value > 0 ? (ulong)(value * 10000000) : 0;

        /// <summary>
        /// Metodo statico di classe per trasformare i valori della videocamera in secondi
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static float UlongToSeconds(ulong value) => (float)value / 10000000;

        /// <summary>
        /// Vero quando il casco è stato inizializzato
        /// </summary>
        private Boolean _init = false;

        /// <summary>
        /// Dispositivi trovati nel sistema
        /// </summary>
        private tDSCameraDevInfo[] _deviceList = new tDSCameraDevInfo[10];

        /// <summary>
        /// Incremento di esposizione
        /// </summary>
        private UInt64 stepExp = SecondsToUlong(0.01f);

        /// <summary>
        /// Configurazione di compilazione attuale
        /// </summary>
        private Compilazione _compilazioneAttuale
        {
            get
            {
#if DEBUG
                return Compilazione.Debug;
#elif STAGE
            return Compilazione.Stage;
#else
                return Compilazione.Release;
#endif
            }
        }
        PerformanceCounter? _cpuCounter = null;

        private Action? _moveROICallback = null;

        /// <summary>
        /// Prova a recuperare l'uso dei CPU del processo
        /// </summary>
        private float CurrentCPUusage
        {
            get
            {
                if (_cpuCounter == null)
                    _cpuCounter = new PerformanceCounter("Process", "% Processor Time", _currentProcess.ProcessName);

                var cpuUsage = _cpuCounter.NextValue() / Environment.ProcessorCount;
                Console.WriteLine(String.Format("process CPU {0}%", cpuUsage.ToString()));
                return cpuUsage;
            }
        }

        public string CameraSerialID { get => _cameraSerialID; }
        public int CameraConnectionAttempts { get => _cameraConnectionAttempts; }

        private int _cameraConnectionAttempts = 0;


        private Boolean _isHighBrightness = true;

        /// <summary>
        /// Stato vero quando la fotocamera e correttamente connessa al computer
        /// </summary>
        private Boolean _isCameraPresent = false;

        public Boolean IsCameraPresent { get => _isCameraPresent; }

        /// <summary>
        /// Stato vero quando stà acquisendo
        /// </summary>
        private Boolean _isAcquiring = false;
        public Boolean IsAcquiring { get => _isAcquiring; }

        /// <summary>
        /// Frame totali acquisiti dalla camera dall'avvio
        /// </summary>
        private ulong _totalFrames = 0;

        /// <summary>
        /// Frame totali acquisiti dalla camera dall'avvio
        /// </summary>
        public ulong TotalFrames { get => _totalFrames; }

        /// <summary>
        /// Indica il tempo di atttesa tra un trigger e l'altro
        /// Diventa Adattivo se _autoTSampling è true
        /// Deve esssere un multiplo di 14 delle ms, ogni multiplo aumenta la qualità dell'immagine.
        /// </summary>
        private int _deltaTSampling = 43;

        /// <summary>
        /// Indica il tempo di atttesa tra un trigger e l'altro
        /// Deve esssere un multiplo di 14 delle ms, ogni multiplo aumenta la qualità dell'immagine.
        /// </summary>
        public UInt32 DeltaTSampling
        {
            get
            {
                return (UInt32)_deltaTSampling;
            }

            set
            {
                _deltaTSampling = value > 0 ? (int)value : 43;
            }
        }

        private Boolean _autoTSampling = true;

        public bool AutoTSampling { get => _autoTSampling; set => _autoTSampling = value; }

        /// <summary>
        /// HWND del control PictureBox
        /// IMPORTANTE viene utilizzato anche come comando di start e stop della camera
        /// </summary>
        private IntPtr _pictureBoxHandle = IntPtr.Zero;
        public IntPtr PictureBoxHandle { get => _pictureBoxHandle; set => _pictureBoxHandle = value; }

        private double _fps = 0;

        /// <summary>
        /// Fps attuali ottenuti dalla camera
        /// </summary>
        public double FPS { get => Math.Round(_fps, 2); }

        private UInt32 _fpsReducer = 2;

        /// <summary>
        /// Imposta un divisore per gli fps prodotti dalla camera
        /// </summary>
        public uint FPSReducer { get => _fpsReducer; set => _fpsReducer = value > 0 ? value : 1; }

        private tDSROISize _roi = new tDSROISize();

        /// <summary>
        /// ROI ottenute dalla camera
        /// </summary>
        public Rectangle ROI { get => new Rectangle(_roi.iHOffset, _roi.iVOffset, _roi.iWidth, _roi.iHeight); }

        private Boolean _holdROI = false;

        /// <summary>
        /// Vero blocca il cambio dela ROI
        /// </summary>
        public Boolean HoldROI { get => _holdROI; set => _holdROI = value; }

        private int _heightROI = 200;


        /// <summary>
        /// Altezza della ROI
        /// </summary>
        public int HeightROI
        {
            get => _heightROI;
            set
            {
                if (_isCameraPresent)
                {
                    if (value > 0 && value < _cameraCapabilities.sImageSizeRange.iHeightMax)
                    {
                        _heightROI = value;
                        _updateRoi();
                    }
                }
            }
        }

        private int _verticalOffsetROI = 0;

        /// <summary>
        /// Offset verticale della ROI
        /// </summary>
        public int VerticalOffsetROI
        {
            get => _verticalOffsetROI;
            set
            {
                if (_isCameraPresent)
                {
                    if (value >= 0 && !(value + _heightROI > _cameraCapabilities.sImageSizeRange.iHeightMax))
                    {
                        _verticalOffsetROI = value;
                        _updateRoi();
                    }
                }
            }
        }


        private int _horizontalOffsetROI = 81;
        /// <summary>
        /// Offset orizzontale della ROI
        /// </summary>
        public int HorizontalOffsetROI
        {
            get => _horizontalOffsetROI;
            set
            {
                if (_isCameraPresent)
                {
                    if (value > 0 && value < _cameraCapabilities.sImageSizeRange.iWidthMax)
                    {
                        _horizontalOffsetROI = value;
                        _updateRoi();
                    }
                }
            }
        }

        private byte _sharpness = 7;

        public byte Sharpness
        {
            get => _sharpness;
            set
            {
                _sharpness = value;
                valmetroCamera.CameraSetEdgeGain(_cameraID, _sharpness);
                valmetroCamera.CameraSetEdgeEnhance(_cameraID, false);
            }
        }

        /// <summary>
        /// Target luminosità video
        /// </summary>
        public byte Target
        {
            get
            {
                byte _aetarget = 0;
                valmetroCamera.CameraGetAeTarget(_cameraID, ref _aetarget);
                return _aetarget;
            }
            set
            {
                byte v = value < 20 ? (byte)20 : value > 200 ? (byte)200 : value;
                valmetroCamera.CameraSetAeTarget(_cameraID, v);
            }
        }

        private Size _acquisitionFrameSize = new Size(1920, 1080);
        public Size AcquisitionFrameSize { get => _isCameraPresent ? new Size(_cameraCapabilities.sImageSizeRange.iWidthMax, _cameraCapabilities.sImageSizeRange.iHeightMax) : Size.Empty; }

        /// <summary>
        /// Callback intera di acquisizione, se la pictureBox è nulla, il frame viene emesso solo qui, viene emesso anche se unassigned
        /// </summary>
        private Action<BeldaRelRawCameraFrame>? _beldaRelNewFrameAnalyzerCallBack = null;

        public Action<BeldaRelRawCameraFrame>? BeldaRelNewFrameAnalyzerCallBack { get => _beldaRelNewFrameAnalyzerCallBack; set => _beldaRelNewFrameAnalyzerCallBack = value; }

        /// <summary>
        /// Massima esposizione in secondi
        /// </summary>
        UInt64 _maxExposure = UInt64.MaxValue;

        float _maxExposureFloat = float.MaxValue;

        /// <summary>
        /// Massima esposizione in secondi
        /// </summary>
        public float MaxEsposure { get => _maxExposureFloat; set { _maxExposureFloat = value; _maxExposure = (ulong)(_maxExposureFloat * 10000000); } }

        UInt64 _startExposure = SecondsToUlong(0.04f);
        UInt64 _exposure = SecondsToUlong(0.04f);

        public UInt64 Exposure { get => _exposure; }

        /// <summary>
        /// Se vero reilevamento automatico dell'esposizione
        /// </summary>
        private Boolean _exposureAutoAdapt = true;

        /// <summary>
        /// Se vero reilevamento automatico dell'esposizione
        /// </summary>
        public Boolean ExposureAutoAdapt { get => _exposureAutoAdapt; set => _exposureAutoAdapt = value; }


        /// <summary>
        /// Costruttore
        /// </summary>
        public Do3ThinkCameraManager()
        {
            _initCostruttore();
        }

        /// <summary>
        /// Costruttore
        /// </summary>
        /// <param name="CameraSerialID">Stringaq che contine il modello della vodeocamera</param>
        public Do3ThinkCameraManager(string CameraSerialID = "")
        {
            if (CameraSerialID != "")
                _cameraSerialID = CameraSerialID;

            _initCostruttore();
        }

        /// <summary>
        /// Cosntruttore interno per inizializzare la libreria
        /// </summary>
        private void _initCostruttore()
        {
            this._writeLineOnConsole("Check Camera Presence");
            _createGrayPaletteForFrame();

            _currentProcess = Process.GetCurrentProcess();
            _currentProcess.PriorityClass = CameraManagerSettings.CurrentProcessPriority;
            _currentProcess.PriorityBoostEnabled = true;

            var t = new Task(() => { _threadCheckPresenzaCamera(); });
            t.Start();
        }

        ColorPalette _grayPalette;

        /// <summary>
        /// Colori dei frame di tipo Bitmap in tonalita di grigio.
        /// </summary>
        public ColorPalette GrayPalette { get => _grayPalette; }


        private Boolean _changeROI = false;
        /// <summary>
        /// Funzione di start/stop.
        /// IMPORTANTE viene utilizzato anche come comando di start e stop della camera
        /// settare prima PictureBoxHandle
        /// </summary>
        public Boolean ToggleCamera()
        {
            emDSCameraStatus retVal = emDSCameraStatus.OK;
            try
            {
                if (_isCameraPresent && !_isAcquiring)
                {
                    if (_cameraID == -1)
                    {
                        _callback = new valmetroCamera.DelegateProc(_snapThreadCallback);
                        retVal = valmetroCamera.CameraInit(_callback, _deviceInfoSelected.acFriendlyName, _pictureBoxHandle, ref _cameraID);
                        if (retVal != emDSCameraStatus.OK)
                        {
                            _cameraID = -1;
                            return false;
                        }
                    }

                    byte[] pSN = new byte[32];
                    int iNum = 0;
                    valmetroCamera.CameraReadSN(_cameraID, 2, pSN, pSN.Length, ref iNum);
                    _cameraSerialID = new System.Text.ASCIIEncoding().GetString(pSN);

                    retVal = valmetroCamera.CameraGetCapability(_cameraID, ref _cameraCapabilities);

                    _setCameraExposureSettings_DEFAULT();

                    retVal = valmetroCamera.CameraSetTriggerMode(_cameraID, 0);

                    retVal = valmetroCamera.CameraPlay(_cameraID);

                    _setImageConfigurations_DEFAULT();


                    _verticalOffsetROI = (_cameraCapabilities.sImageSizeRange.iHeightMax / 2) - (_heightROI / 2);

                    _roi.iHeight = _heightROI;

                    _roi.iWidth = _cameraCapabilities.sImageSizeRange.iWidthMax - _horizontalOffsetROI;
                    _roi.iHOffset = _horizontalOffsetROI;
                    _roi.iVOffset = _verticalOffsetROI;

                    retVal = valmetroCamera.CameraSetImageSize(_cameraID, true, _roi.iHOffset, _roi.iVOffset, _roi.iWidth, _roi.iHeight, false);


                    _init = true;
                    _isAcquiring = true;
                }
                else if (_isCameraPresent && _isAcquiring)
                {
                    _isAcquiring = false;
                    _threadTriggerState = false;

                    Thread.Sleep(500);
                    retVal = valmetroCamera.CameraPause(_cameraID);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Aumenta o dimunuisce l'esposizione 
        /// </summary>
        /// <param name="Up">Vero aumenta - falso diminuisce</param>
        /// <returns></returns>
        public Boolean ChangeExposure(bool Up)
        {
            Boolean changed = false;

            if (_exposureAutoAdapt)
                return false;

            ulong _curExp_min = 0;
            ulong _curExp_max = 0;
            ulong _curExp = 0;
            emDSCameraStatus retVal = emDSCameraStatus.OK;
            valmetroCamera.CameraGetExpTimeForTrig(_cameraID, ref _curExp, ref _curExp_max, ref _curExp_min);

            if (_maxExposure < UInt64.MaxValue)
                _curExp_max = _maxExposure;

            if (Up)
            {
                // se supero il massimo, non superbilo
                changed = (_curExp + stepExp) < _curExp_max;
                _exposure = ((_curExp + stepExp) < _curExp_max) ? _curExp + stepExp : _curExp;
            }
            else
            {
                changed = (_curExp > stepExp && _curExp - stepExp > _curExp_min) ? true : false;
                _exposure = (_curExp > stepExp && _curExp - stepExp > _curExp_min) ? _curExp - stepExp : _curExp;
            }

            retVal = valmetroCamera.CameraSetExpTimeForTrig(_cameraID, _exposure);
            _setStrobeTrigger(_exposure);

            return (retVal == emDSCameraStatus.OK && changed);
        }

        /// <summary>
        /// Imposta le configurazioni da utilizzare quando il display del BeldaRel è spento
        /// </summary>
        /// <param name="isOutdoor">True se e all'aperto</param>
        /// <returns></returns>
        public Boolean SetImageConfigurations_DARK(Boolean isOutdoor = false)
        {
            emDSCameraStatus retVal;
            Byte _brightness = _isHighBrightness ? (byte)60 : isOutdoor ? (byte)20 : (byte)90;
            retVal = valmetroCamera.CameraSetAeTarget(_cameraID, _brightness);


            float _newStartExposureFloat = 0.02f;
            ulong _newStartExposure = _isHighBrightness ? SecondsToUlong(_newStartExposureFloat) : isOutdoor ? SecondsToUlong(_newStartExposureFloat) : _startExposure;
            retVal = valmetroCamera.CameraSetExposureTime(_cameraID, _newStartExposure);

            byte gamma = 40;
            retVal = valmetroCamera.CameraSetGammaState(_cameraID, true);
            retVal = valmetroCamera.CameraSetGamma(_cameraID, gamma);
            retVal = valmetroCamera.CameraSetContrastState(_cameraID, true);
            retVal = valmetroCamera.CameraSetContrast(_cameraID, isOutdoor ? (byte)200 : (byte)200);
            retVal = valmetroCamera.CameraSetEdgeEnhance(_cameraID, true);

            // CameraSetEdgeGain solo se setto in precedenza ptSharpenThreshold.bEnable = false;
            _sharpness = isOutdoor ? Byte.MinValue : Byte.MinValue;
            retVal = valmetroCamera.CameraSetEdgeGain(_cameraID, _sharpness);

            retVal = valmetroCamera.CameraSetBlackLevelState(_cameraID, true);
            retVal = valmetroCamera.CameraSetBlackLevel(_cameraID, -10, -10, -10, 0);

            return true;
        }
        /// <summary>
        /// Imposta le configurazioni da utilizzare quando il display del BeldaRel è acceso
        /// </summary>
        /// <returns></returns>
        public Boolean SetImageConfigurations_BRIGHT()
        {
            emDSCameraStatus retVal;
            retVal = valmetroCamera.CameraSetAeTarget(_cameraID, 120);
            retVal = valmetroCamera.CameraSetBlackLevelState(_cameraID, true);
            retVal = valmetroCamera.CameraSetBlackLevel(_cameraID, -50, -50, -50, 0);
            retVal = valmetroCamera.CameraSetBlackLevelState(_cameraID, true);

            return true;
        }

        /// <summary>
        /// Imposta o resetta un GPIO
        /// </summary>
        /// <param name="number">Numero di GPIO da modificare</param>
        /// <param name="on">Imposta lo stato del GPIO come acceso o spento</param>
        /// <returns>True se effettuato correttamente</returns>
        public Boolean SetGPIO(int number, bool on)
        {
            if (on)
                return _setGPIOHigh(number) == emDSCameraStatus.OK;
            else
                return _setGPIOLow(number) == emDSCameraStatus.OK;
        }

        /// <summary>
        /// Imposta la ROI al centro
        /// </summary>
        /// <param name="callback">Azioni da effettuare quando la roi viene modificata, può essere nulla</param>
        /// <returns>True se effettuato correttamente</returns>
        public Boolean SetCentralROI(Action? callback = null)
        {
            _moveROICallback = callback;
            _verticalOffsetROI = (_cameraCapabilities.sImageSizeRange.iHeightMax / 2) - (_heightROI / 2);

            _roi.iHeight = _heightROI;

            _roi.iWidth = _cameraCapabilities.sImageSizeRange.iWidthMax - _horizontalOffsetROI;
            _roi.iHOffset = _horizontalOffsetROI;
            _roi.iVOffset = _verticalOffsetROI;

            _updateRoi();
            return true;
        }

        /// <summary>
        /// Imposta la ROI in basso
        /// </summary>
        /// <param name="callback">Azioni da effettuare quando la roi viene modificata, può essere nulla</param>
        /// <returns>True se effettuato correttamente</returns>
        public Boolean SetLowerROI(Action? callback = null)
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

        /// <summary>
        /// Imposta la ROI in alto
        /// </summary>
        /// <param name="callback">Azioni da effettuare quando la roi viene modificata, può essere nulla</param>
        /// <returns>True se effettuato correttamente</returns>
        public Boolean SetUpperROI(Action? callback = null)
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

        /// <summary>
        /// Resetta la ROI
        /// </summary>
        /// <param name="callback">Azioni da effettuare quando la roi viene modificata, può essere nulla</param>
        /// <returns>True se effettuato correttamente</returns>
        public Boolean ResetROI(Action? callback = null)
        {
            _moveROICallback = callback;
            _resetRoi();
            return true;
        }
        #region threads e funzioni private

        /// <summary>
        /// Permette di assegnare il codice seriale della videocamera USB3Vision
        /// E possibile assegnarlo dal software apposito o ricevendolo direttamente con l'inizzializzazione della camera
        /// la funzione non funziona
        /// </summary>
        /// <param name="psw">Password necessaria ad alcuni modelli di videocamere</param>
        /// <param name="SN">Nuovo Seriale</param>
        /// <returns></returns>
        public Boolean SetCameraSN(string psw, string SN)
        {
            Boolean returnValue = false;
            //il seriale deve essere di 32 bytes
            if (psw == "password" && SN != null && SN.Length == 32)
            {
                if (_cameraID != -1)
                {
                    byte[] w_pSN = new byte[32];
                    int _iNum = 0;
                    w_pSN = System.Text.Encoding.Default.GetBytes(SN);
                    returnValue = emDSCameraStatus.OK == valmetroCamera.CameraReadSN(_cameraID, 2, w_pSN, w_pSN.Length, ref _iNum);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Thread di trigger per controllare la camera
        /// Inserisce il tempo di attesa tra intervalli di Trigger
        /// </summary>
        void _threadTrigger()
        {
            emDSCameraStatus retVal = emDSCameraStatus.OK;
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
                        retVal = valmetroCamera.CameraTrigger(_cameraID);
                        if (_autoTSampling)
                        {
                            if (TotalFrames % 40 == 0)
                            {
                                float _CPUUsage = CurrentCPUusage;
                                if (_CPUUsage > 0)
                                {
                                    if (_CPUUsage > 15)
                                    {
                                        _deltaTSampling = _deltaTSampling + 3 <= 45 ? _deltaTSampling += 3 : _deltaTSampling;
                                    }
                                    else
                                    {
                                        _deltaTSampling = _deltaTSampling - 3 >= 15 ? _deltaTSampling -= 3 : _deltaTSampling;
                                    }
                                }

                            }
                        }
                    }

                }
                Thread.Sleep(_deltaTSampling);
            }
        }

         
        static Byte[] rawImageData;

        UInt64 _lastTimestamp = 0; // tengo traccia dell'ultimo frame di ogni ciclo

        long _realFramesNumber = 0;
        /// <summary>
        /// Questa funzione viene utilizzata durante la fase di acquisizione per ottenere il frame
        /// Il frame viene inviato alla Picturebox se presente o nella callback BeldaRelNewFrameAnalyzerCallBack
        /// </summary>
        /// <param name="m_iCam">Indica la telecamera dalla quale proviene il frame</param>
        /// <param name="pbyBuffer">Puntatore ai byte del frame</param>
        /// <param name="sFrInfo">Informazioni aggiuntiva sul frame, indico l'HOffset, VOffset, Altezza e Larghezza del buffer in questo caso sono uguali alla larghezza e altezza del frame</param>
        /// <returns>Se diverso da zero la API blocca l'acquisizione dei frame</returns>
        unsafe public int _snapThreadCallback(int m_iCam, IntPtr pbyBuffer, ref tDSFrameInfo sFrInfo)
        {
            Thread.CurrentThread.Priority = CameraManagerSettings.ThreadElaborationPriority;
            _realFramesNumber++;

            if (_fpsReducer != 1 && _realFramesNumber % _fpsReducer != 0)
            {
                return 0;
            }

            if (_init)
            {
                if (sFrInfo.uiTimeStamp > _lastTimestamp)
                {
                    _fps = 1_000_000 / (sFrInfo.uiTimeStamp - _lastTimestamp);
                    _lastTimestamp = sFrInfo.uiTimeStamp;
                }
            }

            tDSFrameInfo psFrameInfo = sFrInfo;
            int _rawImageDataLenght = (int)psFrameInfo.uBytes;
            IntPtr brightnessFrame_IntPtr = valmetroCamera.CameraISP(m_iCam, pbyBuffer, ref psFrameInfo);

            if (rawImageData == null || rawImageData.Length != _rawImageDataLenght)
                rawImageData = new byte[_rawImageDataLenght];

            fixed (Byte* pt = rawImageData)
            {
                //Copio l'immagine nella variabile statica
                Byte* brigthFrameBytesPointer = (Byte*)brightnessFrame_IntPtr.ToPointer();

                for (int i = 0; i < _rawImageDataLenght; i++)
                {
                    Byte* cPixel = brigthFrameBytesPointer + ((_rawImageDataLenght - 1 - i) * 3);
                    Byte* tPixel = pt + i;                    
                    *tPixel = *cPixel;
                }
            }

            Rectangle imgRectangle = new Rectangle((int)psFrameInfo.uHOff, (int)psFrameInfo.uVOff, (int)psFrameInfo.uiWidth, (int)psFrameInfo.uiHeight);
            Size CameraSize = new Size(_cameraCapabilities.sImageSizeRange.iWidthMax, _cameraCapabilities.sImageSizeRange.iHeightMax);
            using (BeldaRelRawCameraFrame newFrame = new BeldaRelRawCameraFrame(rawImageData, _lastTimestamp, imgRectangle.Size, CameraSize, imgRectangle, pbyBuffer + rawImageData.Length, IntPtr.Zero, CameraFrameSource.DO3THINK, Technology.DARK))
            {
                if (_beldaRelNewFrameAnalyzerCallBack != null)
                    _beldaRelNewFrameAnalyzerCallBack(newFrame);
            }
            _totalFrames++;
            return 0;
        }

        private emDSCameraStatus _setStrobeTrigger(ulong newExp)
        {
            tDSTrigger[] structs = _cameraCapabilities.pTriggerDesc;
            int i = 0; //identificativo        
            uint polartity = 0; //polartity        
            uint width = 0; //延时
            return valmetroCamera.CameraSetStrobePulse(_cameraID, i, polartity, width);
        }

        /// <summary>
        /// Prova a connettere la videocamera in un thread a parte, ritentando una volta al secondo
        /// </summary>
        void _threadCheckPresenzaCamera()
        {
            do
            {
                if (_cameraConnectionAttempts > 0)
                    Thread.Sleep(1000);
                try
                {
                    _checkPresenzaCamera();
                }
                catch (Exception ex)
                {
                    var currentError = ex.Message;
                }
             
                _cameraConnectionAttempts++;
            } while (!_isCameraPresent && _cameraConnectionAttempts < _maxCameraConnectionAttempts);
        }

        /// <summary>
        /// trova la videocamera del casco connessa tramite USB3 al PC
        /// </summary>
        void _checkPresenzaCamera()
        {
            emDSCameraStatus retVal = emDSCameraStatus.OK;

            retVal = valmetroCamera.CameraGetDevList(ref _deviceList, ref _devicesTotalNumbers);

            if (_devicesTotalNumbers > 0)
            {
                if (retVal == emDSCameraStatus.OK)
                {
                    Boolean deviceFounded = true;
                    _deviceInfoSelected = _deviceList[0];
                    if (_cameraSerialID != "")
                    {
                        var selectDeviceList = _deviceList.ToList().Where(c => c.acProductSeries == _cameraSerialID).ToArray();
                        if (selectDeviceList.Length == 1)
                        {
                            _deviceInfoSelected = selectDeviceList[0];
                        }
                        else
                        {
                            deviceFounded = false;
                        }
                    }

                    if (deviceFounded)
                    {
                        _isCameraPresent = true;
                        _writeLineOnConsole($"Camera Found: {_deviceInfoSelected.acFriendlyName}");
                    }
                }
            }
        }

        /// <summary>
        /// Aggiorna la ROI
        /// </summary>
        void _updateRoi()
        {
            if (!_changeROI && !_holdROI)
            {
                Task t = new Task(() =>
                {
                    Boolean chagedCameraROI = true;
                    valmetroCamera.CameraGetImageSize(_cameraID, ref chagedCameraROI, ref _roi.iHOffset, ref _roi.iVOffset, ref _roi.iWidth, ref _roi.iHeight, false);

                    _roi.iHeight = _heightROI;
                    _roi.iVOffset = _verticalOffsetROI;
                    _roi.iWidth = _cameraCapabilities.sImageSizeRange.iWidthMax - _horizontalOffsetROI;
                    _roi.iHOffset = _horizontalOffsetROI;

                    valmetroCamera.CameraSetImageSize(_cameraID, true, _roi.iHOffset, _roi.iVOffset, _roi.iWidth, _roi.iHeight, false);
                    Action? cb = _moveROICallback;
                    _moveROICallback = null;
                    cb?.Invoke();
                });

                t.Start();
            }
        }
        /// <summary>
        /// Resetta la ROI
        /// </summary>
        void _resetRoi()
        {
            if (!_changeROI && !_holdROI)
            {
                Task t = new Task(() =>
                {
                    Boolean chagedCameraROI = true;
                    valmetroCamera.CameraGetImageSize(_cameraID, ref chagedCameraROI, ref _roi.iHOffset, ref _roi.iVOffset, ref _roi.iWidth, ref _roi.iHeight, false);

                    _verticalOffsetROI = 0;
                    _roi.iHeight = _cameraCapabilities.sImageSizeRange.iHeightMax;

                    _roi.iWidth = _cameraCapabilities.sImageSizeRange.iWidthMax - _horizontalOffsetROI;
                    _roi.iHOffset = _horizontalOffsetROI;
                    _roi.iVOffset = _verticalOffsetROI;

                    valmetroCamera.CameraSetImageSize(_cameraID, true, _roi.iHOffset, _roi.iVOffset, _roi.iWidth, _roi.iHeight, false);
                    Action? cb = _moveROICallback;
                    _moveROICallback = null;
                    cb?.Invoke();
                });

                t.Start();
            }
        }

        /// <summary>
        /// Setta le configurazioni per l'autoesposizione
        /// </summary>
        Boolean _setCameraExposureSettings_DEFAULT()
        {
            emDSCameraStatus retVal;
            retVal = valmetroCamera.CameraSetAeMode(_cameraID, 2);
            retVal = valmetroCamera.CameraSetGamma(_cameraID, 100);
            retVal = valmetroCamera.CameraSetGammaState(_cameraID, false);
            retVal = valmetroCamera.CameraSetExposureTime(_cameraID, _startExposure);
            retVal = valmetroCamera.CameraSetAeState(_cameraID, true);

            // inizio strobo
            int identifier = 1;
            retVal = valmetroCamera.CameraSetStrobePulse(_cameraID, identifier, 0, 0);
            retVal = valmetroCamera.CameraSetStrobeOutStateEx(_cameraID, false);
            // fine strobo

            //preferibile quando si usa l'esposizione automatica
            int x = _roi.iWidth / 5;
            int y = _roi.iHeight / 4;

            retVal = valmetroCamera.CameraSetAEWindow(_cameraID, x, y, x * 3, _roi.iHeight - y );

            // spegne la iluminazione del casco quando si accende
            SetGPIO(0, true);

            //Sets the camera to Raw Mode
            retVal = valmetroCamera.CameraSetMediaType(_cameraID, emDSDataType.Bayer8);
            retVal = valmetroCamera.CameraSetMirror(_cameraID, emDSMirrorDirection.MIRROR_DIRECTION_HORIZONTAL, false);

            return true;
        }

        /// <summary>
        /// Setta le configurazioni base per migliorare le immagini
        /// </summary>
        Boolean _setImageConfigurations_DEFAULT()
        {
            emDSCameraStatus retVal;
            // disable antiflicker (50/60 Hz)
            retVal = valmetroCamera.CameraSetAntiFlick(_cameraID, false);

            //disable gamma correction
            retVal = valmetroCamera.CameraSetGammaState(_cameraID, false);

            //enalbe contrast correction
            retVal = valmetroCamera.CameraSetContrastState(_cameraID, true);
            retVal = valmetroCamera.CameraSetContrast(_cameraID, 120);

            //nierarchial based processing
            retVal = valmetroCamera.CameraSetBayertoRGBType(_cameraID, 1);

            //powerful black noise cancellation
            retVal = valmetroCamera.CameraSetBlackLevelState(_cameraID, false);

            //Noise removal algorithm
            retVal = valmetroCamera.CameraSetNoiseReductionState(_cameraID, true);
            retVal = valmetroCamera.CameraSetNoiseReductionGain(_cameraID, 100);

            //self adaptive sharpening
            retVal = valmetroCamera.CameraSetEdgeEnhance(_cameraID, true);

            // CameraSetEdgeGain solo se setto in precedenza ptSharpenThreshold.bEnable = false;
            _sharpness = 100;
            retVal = valmetroCamera.CameraSetEdgeGain(_cameraID, _sharpness);

            //Imposta di default l'immagine scura
            return SetImageConfigurations_DARK();
        }

        /// <summary>
        /// setta un GPIO Alto
        /// </summary>
        /// <param name="number">Da 0 a 2</param>
        /// <returns></returns>
        emDSCameraStatus _setGPIOHigh(int number)
        {
            if (number >= 0 && number <= 2)
            {
                ushort byGPIO = 0;
                if (emDSCameraStatus.OK == valmetroCamera.CameraGetUserGPIOOut(_cameraID, ref byGPIO))
                {
                    if (number == 0)
                    {
                        byGPIO = (ushort)(byGPIO & 0xFE);
                    }
                    else if (number == 1)
                    {
                        byGPIO = (ushort)(byGPIO & 0xFD);
                    }
                    else if (number == 2)
                    {
                        byGPIO = (ushort)(byGPIO & 0xFB);
                    }
                }
                return valmetroCamera.CameraSetUserGPIOOut(_cameraID, byGPIO);
            }


            return emDSCameraStatus.PARAMETER_INVALID;
        }

        /// <summary>
        /// setta un GPIO basso
        /// </summary>
        /// <param name="number">Da 0 a 2</param>
        /// <returns></returns>
        emDSCameraStatus _setGPIOLow(int number)
        {
            if (number >= 0 && number <= 2)
            {
                emDSCameraStatus retVal = emDSCameraStatus.OK;
                ushort byGPIO = 0;
                if (emDSCameraStatus.OK == valmetroCamera.CameraGetUserGPIOOut(_cameraID, ref byGPIO))
                {
                    if (number == 0)
                    {
                        byGPIO = (ushort)(byGPIO | 0x01);
                    }
                    else if (number == 1)
                    {
                        byGPIO = (ushort)(byGPIO | 0x02);
                    }
                    else if (number == 2)
                    {
                        byGPIO = (ushort)(byGPIO | 0x04);
                    }
                }
                return valmetroCamera.CameraSetUserGPIOOut(_cameraID, byGPIO);
            }

            return emDSCameraStatus.PARAMETER_INVALID;
        }


        /// <summary>
        /// Crea una Palette di colori in tonalità di grigi
        /// </summary>
        void _createGrayPaletteForFrame()
        {
            Bitmap bmp = new Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
            ColorPalette grayScalePalette = bmp.Palette;
            Color[] entries = grayScalePalette.Entries;
            for (int i = 0; i < 256; i++)
            {
                entries[i] = Color.FromArgb(i, i, i);
            }

            _grayPalette = grayScalePalette;
        }

        /// <summary>
        /// Scrive sulla console se la compilazione e fatta come debug
        /// </summary>
        /// <param name="Text">Testo da scrivere</param>
        void _writeLineOnConsole(string Text)
        {
            if (_compilazioneAttuale != Compilazione.Release)
                Console.WriteLine(Text);
        }


        #endregion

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
