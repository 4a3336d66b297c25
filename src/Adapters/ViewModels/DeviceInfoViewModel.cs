using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using ConfigurationEditor.DeviceCommunication;
using System;

namespace ConfigurationEditor.Infrastructure.Adapters.ViewModels
{
    /// <summary>
    /// Представляет информацию об устройстве, объединяя информацию из онлайн-источника и шаблонную информацию о устройстве.
    /// </summary>
    /// <remarks>
    /// Поскольку информация об устройстве поступает со разных источников, то для корректного отображения
    /// необходимо преобразование в единый формат. Класс реализует это преобразование.
    /// </remarks>
    public partial class DeviceInfoViewModel : ObservableObject
    {
        /// <summary>
        /// The online info feeds the name, number, id, address and version; the template info feeds
        /// the image and texts. Either may be null, and the getters then yield an empty string,
        /// null or false.
        /// </summary>
        private DeviceInfo? _onlineDeviceInfo;
        private DeviceInfo? _templateDeviceInfo;

        /// <summary>
        /// Представляет информацию об устройстве, включая его название и версию прошивки.
        /// </summary>
        /// <remarks>
        /// Используется для отображения параметров устройства в пользовательском интерфейсе и для внутренней обработки.
        /// Заполняется как из онлайн, так и из оффлайн источника.
        /// </remarks>
        public DeviceInfo? DeviceInfo
        {
            get => _onlineDeviceInfo;
            set
            {
                if (SetProperty(ref _onlineDeviceInfo, value))
                {
                    // Derived read-only properties are raised here because they have no
                    // notification of their own.
                    OnPropertyChanged(nameof(Name));
                    OnPropertyChanged(nameof(FirmwareVersion));
                    OnPropertyChanged(nameof(FactoryNumber));
                    OnPropertyChanged(nameof(Id));
                    OnPropertyChanged(nameof(IpAddress));
                    OnPropertyChanged(nameof(ListFactoryName));
                    OnPropertyChanged(nameof(ListFirmwareVersion));
                    OnPropertyChanged(nameof(IsPlaceholder));
                    OnPropertyChanged(nameof(InfoName));
                }
            }
        }

        /// <summary>
        /// Пустой конструктор (для кнопки "добавить устройство").
        /// </summary>
        public DeviceInfoViewModel()
        {
            _onlineDeviceInfo = null;
            _templateDeviceInfo = null;                        
        }

        /// <summary>
        /// Конструктор для создания объекта информации об устройстве в оффлайне
        /// </summary>
        public DeviceInfoViewModel(DeviceInfo onlineInfo)
        {
            _onlineDeviceInfo = onlineInfo;
            _templateDeviceInfo = null;
        }

        #region Информация с устройства
        /// <summary>
        /// Имя устройства.
        /// Если онлайн-информация недоступна, возвращает пустую строку.
        /// </summary>
        public string Name => _onlineDeviceInfo?.Name ?? string.Empty;

        /// <summary>
        /// Заводской номер устройства.
        /// Если онлайн-информация недоступна, возвращает пустую строку.
        /// </summary>
        public string FactoryNumber => _onlineDeviceInfo?.FactoryNumber ?? string.Empty;

        /// <summary>
        /// Идентификатор устройства (UID).
        /// Если онлайн-информация недоступна, возвращает пустую строку.
        /// </summary>
        public string Id => _onlineDeviceInfo?.Id ?? string.Empty;

        /// <summary>
        /// IP-адрес устройства.
        /// Если онлайн-информация недоступна, возвращает пустую строку.
        /// </summary>
        public string IpAddress => _onlineDeviceInfo?.IpAddress ?? string.Empty;

        /// <summary>
        /// Версия прошивки устройства.
        /// Если онлайн-информация недоступна, возвращает пустую строку.
        /// </summary>
        public string FirmwareVersion => _onlineDeviceInfo?.FirmwareVersion ?? string.Empty;

        /// <summary>
        /// Имя устройства для DevicesListControl;
        /// </summary>
        public string ListFactoryName
        {
            get
            {
                // A non-empty algorithm name wins, then the device name, then an empty string.
                // Example: Name "X" with Algorithm.Name "Y" gives "Y".
                return string.IsNullOrEmpty(DeviceInfo?.Algorithm?.Name) ? 
                    DeviceInfo?.Name ?? string.Empty : 
                    DeviceInfo.Algorithm.Name;
            }
        }

        /// <summary>
        /// Версия прошивки для DevicesListControl;
        /// </summary>
        public string ListFirmwareVersion
        {
            get
            {
                // Same precedence as ListFactoryName: the algorithm version, then FirmwareVersion,
                // then empty.
                return string.IsNullOrEmpty(DeviceInfo?.Algorithm?.Version) ?
                    DeviceInfo?.FirmwareVersion ?? string.Empty :
                    DeviceInfo.Algorithm.Version;
            }
        }
        #endregion

        #region Информация из шаблона
        /// <summary>
        /// Добавляет информацию из шаблона об устройстве в текущую модель информации об устройстве.
        /// </summary>
        /// <param name="templateDevice">Информация взятая из шаблона проекта.</param>
        public void EnrichWithTemplateDevice(DeviceInfo templateDevice)
        {
            // Passing the same instance again raises no notifications.
            if (ReferenceEquals(_templateDeviceInfo, templateDevice)) return;

            _templateDeviceInfo = templateDevice;

            OnPropertyChanged(nameof(Image));
            OnPropertyChanged(nameof(WhatsNew));
            OnPropertyChanged(nameof(AboutDevice));
            OnPropertyChanged(nameof(HasOfflineInfo));
            OnPropertyChanged(nameof(HasDetailedInfo));
            OnPropertyChanged(nameof(InfoName));
            OnPropertyChanged(nameof(IsImageVisible));
            OnPropertyChanged(nameof(IsWhatsNewVisible));
            OnPropertyChanged(nameof(IsAboutDeviceVisible));
        }

        /// <summary>
        /// Получает информацию об устройстве "Имя и прошивка".
        /// Если информация о прошивке отсутствует, отображается только имя.
        /// Если отсутствуют данные обоих параметров — возвращается пустая строка.
        /// Предпочтение для отображения имеют данные из шаблона.
        /// </summary>
        public string InfoName
        {
            get
            {
                var info = _templateDeviceInfo ?? _onlineDeviceInfo;
                string name = (string.IsNullOrEmpty(info?.Algorithm?.Name) ?
                    info?.Name : info.Algorithm.Name) ?? string.Empty;

                string firmware = (string.IsNullOrEmpty(info?.Algorithm?.Version) ?
                    info?.FirmwareVersion : info.Algorithm.Version) ?? string.Empty;

                // Examples: "A" and "1.2" give "A / 1.2"; "A" and "" give "A"; "" and "1.2" give
                // "1.2".
                return string.IsNullOrEmpty(name) && string.IsNullOrEmpty(firmware) ? string.Empty :
                       string.IsNullOrEmpty(firmware) ? name : string.IsNullOrEmpty(name) ? firmware : $"{name} / {firmware}";
            }
        }

        /// <summary>
        /// Изображение устройства или null, если информация из шаблона отсутствует.
        /// </summary>
        public Bitmap? Image => _templateDeviceInfo?.Image;

        /// <summary>
        /// Текст "Что нового?" или пустая строка, если информация из шаблона отсутствует.
        /// </summary>
        public string WhatsNew => _templateDeviceInfo?.WhatsNew ?? string.Empty;

        /// <summary>
        /// Текст "Описание устройства" или пустая строка, если информация из шаблона отсутствует.
        /// </summary>
        public string AboutDevice => _templateDeviceInfo?.AboutDevice ?? string.Empty;

        /// <summary>
        /// Возвращает true, если информация из шаблона об устройстве присутствует.
        /// </summary>
        public bool HasOfflineInfo => _templateDeviceInfo != null;

        /// <summary>
        /// Возвращает true, если есть подробная информация об устройстве (что нового, описание или изображение).
        /// </summary>
        public bool HasDetailedInfo => !string.IsNullOrWhiteSpace(WhatsNew) || !string.IsNullOrWhiteSpace(AboutDevice) || Image != null;

        /// <summary>
        /// Whitespace-only text counts as absent, as in HasDetailedInfo.
        /// </summary>
        public bool IsWhatsNewVisible => !string.IsNullOrWhiteSpace(WhatsNew);
        public bool IsAboutDeviceVisible => !string.IsNullOrWhiteSpace(AboutDevice);
        public bool IsImageVisible => Image != null;
        #endregion

        /// <summary>
        /// Признак того, что информации нет. Используется для ситуации, когда нужен элемент списка DevicesListControl, но устройства нет.
        /// </summary>
        public bool IsPlaceholder => _onlineDeviceInfo == null;

        /// <summary>
        /// Показывает, выбран ли данный элемент списка.
        /// Используется для визуальной индикации (например, подсветка строки).
        /// </summary>
        [ObservableProperty]
        private bool _isSelected;
    }   
}
