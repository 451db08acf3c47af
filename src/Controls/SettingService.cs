/*
 * Keeps the application's language setting and rebuilds the culture-specific text around it.
 * Setting Language picks a matching entry from a list built by reflection over the language enum.
 * It then moves the matching XAML resource dictionary to the end of the application's merged
 * dictionaries and raises LanguageChangedHandler. ProductService subscribes to that event through
 * the shared Instance and re-raises its caption, link and product-name properties. It loads the
 * per-language captions and the product list from Products.json on background tasks, adding
 * products to its collection on the UI dispatcher. The remaining nested types carry the captions,
 * the JSON product data and a helper that opens a URL.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;

namespace FileRecovery.Controls
{
    /// <summary>
    /// Holds the current language and the list of selectable languages, and notifies listeners
    /// through both INotifyPropertyChanged-style calls and LanguageChangedHandler.
    /// </summary>
    public class SettingService : BaseService
    {
        /// <summary>
        /// Subscribers receive the string that was assigned to Language, even when the setter
        /// replaced it with "en-US".
        /// </summary>
        public delegate void LanguageChangedEvent(string region);
        public event LanguageChangedEvent LanguageChangedHandler;

        private static SettingService _instance;
        /// <summary>
        /// Created lazily on first access and then shared; ProductService reads Language and
        /// subscribes to the language event through this instance.
        /// </summary>
        public static SettingService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SettingService();
                }
                return _instance;
            }
        }

        public SettingService()
        {

        }

        private List<LanguageModel> _languageList;
        /// <summary>
        /// Built once on first read and cached; later reads return the same list.
        /// </summary>
        public IEnumerable<LanguageModel> LanguageList
        {
            get
            {
                if (_languageList == null)
                {
                    _languageList = new List<LanguageModel>();
                    Type type = typeof(LanguageType);
                    LanguageType[] languageTypes = (LanguageType[])Enum.GetValues(type);
                    foreach (var item in languageTypes)
                    {
                        // Each enum member is looked up as a field so its LanguageAttribute can be
                        // read; members without the attribute are left out of the list.
                        var field = type.GetField(item.ToString());
                        var attributes = field.GetCustomAttributes(typeof(LanguageAttribute), false);
                        if (attributes != null && attributes.Length > 0)
                        {
                            var attribute = ((LanguageAttribute)attributes[0]);
                            _languageList.Add(new LanguageModel()
                            {
                                Val = (int)item,
                                FieldName = item.ToString(),
                                DisplayName = attribute.DisplayName,
                                RegionCode = attribute.RegionCode,
                            });
                        }
                    }
                    // Sorting uses LanguageModel.CompareTo, so the order follows the enum member
                    // names (Chinese, English, French, German, ...), not the declaration order or
                    // Val.
                    _languageList.Sort();
                }
                return _languageList;
            }
        }

        private string _language;
        /// <summary>
        /// Switches the UI language: resolves the matching list entry, updates CurrentItem, brings
        /// the matching resource dictionary forward, then notifies listeners.
        /// </summary>
        public string Language
        {
            get
            {
                return _language;
            }
            set
            {
                _language = value;
                // Only the part before the first dash is matched, and Contains does a substring
                // test, so "de-AT" gives "de" and finds the German entry whose RegionCode is
                // "de-DE".
                var regionCode = value.Split('-')[0];
                var item = LanguageList.FirstOrDefault(model => model.RegionCode.Contains(regionCode));
                // No list entry contains the prefix, for example "it-IT": the stored language
                // becomes "en-US" while the event below still carries "it-IT".
                if (item == null)
                {
                    _language = "en-US";
                    CurrentItem = _language;
                }
                else if (item != this.CurrentItem)
                {
                    // Assigning a string makes the CurrentItem setter look for an exact RegionCode
                    // match; "de-AT" has none, so CurrentItem becomes null, while "de-DE" selects
                    // the German entry.
                    this.CurrentItem = _language;
                }
                // The search below runs over a snapshot of the merged dictionaries taken before
                // the live collection is changed.
                List<ResourceDictionary> dictionaryList = new List<ResourceDictionary>();
                foreach (ResourceDictionary dictionary in Application.Current.Resources.MergedDictionaries)
                {
                    dictionaryList.Add(dictionary);
                }
                // Dictionaries are matched by their Source string exactly, so they must be merged
                // with this same relative path, such as Resources/Languages/de-DE.xaml.
                string requestedCulture = string.Format(@"Resources/Languages/{0}.xaml", _language);
                ResourceDictionary resourceDictionary = dictionaryList.FirstOrDefault(d => d.Source.OriginalString.Equals(requestedCulture));
                // When no dictionary exists for the stored language, the en-US dictionary is
                // brought forward instead.
                if (resourceDictionary == null)
                {
                    requestedCulture = @"Resources/Languages/en-US.xaml";
                    resourceDictionary = dictionaryList.FirstOrDefault(d => d.Source.OriginalString.Equals(requestedCulture));
                }
                // Later merged dictionaries take precedence in WPF resource lookup, so removing
                // and re-adding moves this one to the end and its keys override those of the other
                // language files.
                Application.Current.Resources.MergedDictionaries.Remove(resourceDictionary);
                Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
                LanguageChangedHandler?.Invoke(value);
                OnPropertyChanged("Language");
            }
        }
        private LanguageModel _currentItem;
        /// <summary>
        /// Typed as object so a binding can assign either a region-code string or a LanguageModel.
        /// </summary>
        public object CurrentItem
        {
            get
            {
                // Resolved lazily by exact RegionCode equality with Language; stays null while no
                // entry matches, for example before any language is set.
                if (_currentItem == null)
                {
                    _currentItem = LanguageList.FirstOrDefault(item => item.RegionCode.Equals(Language));
                }
                return _currentItem;
            }
            set
            {
                // A string only looks up the entry and does not change Language; the Language
                // setter relies on this, since it assigns strings here.
                var regionCode = value as string;
                if (regionCode != null)
                {
                    _currentItem = LanguageList.FirstOrDefault(item => item.RegionCode.Equals(regionCode));
                }
                else
                {
                    // A LanguageModel goes through the full Language setter first, then overwrites
                    // the field so the chosen instance wins over the setter's lookup; values of
                    // any other type only raise the change notification.
                    var item = value as LanguageModel;
                    if (item != null)
                    {
                        Language = item.RegionCode;
                        _currentItem = item;
                    }
                }
                OnPropertyChanged("CurrentItem");
            }
        }

        /// <summary>
        /// Marks each LanguageType member with the name shown to the user and its region code; both
        /// default to the Chinese entry when omitted.
        /// </summary>
        [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
        internal class LanguageAttribute : Attribute
        {
            public string DisplayName { get; private set; }
            public string RegionCode { get; private set; }
            public LanguageAttribute(string displayName = "简体中文", string regionCode = "zh-CN", [CallerMemberName] string fieldName = null)
            {
                DisplayName = displayName;
                RegionCode = regionCode;
            }
        }

        /// <summary>
        /// One entry of LanguageList: the enum value, its member name, and the attribute's display
        /// name and region code.
        /// </summary>
        public class LanguageModel : IComparable<LanguageModel>
        {
            public int Val { get; set; } = -1;
            public string FieldName { get; set; } = string.Empty;
            public string DisplayName { get; set; } = string.Empty;
            public string RegionCode { get; set; } = string.Empty;

            /// <summary>
            /// Compares member names with string.CompareTo, which gives the alphabetical order used
            /// by List.Sort in LanguageList.
            /// </summary>
            public int CompareTo(LanguageModel compareModel)
            {
                return this.FieldName.CompareTo(compareModel.FieldName);
            }
        }

        /// <summary>
        /// Supplies the About-style captions, fixed contact values, version and product list, and
        /// keeps them in step with language changes from SettingService.Instance.
        /// </summary>
        public class ProductService : BaseService
        {
            public ObservableCollection<ProductModel> ProductsObservableCollection { get; set; } = new ObservableCollection<ProductModel>();

            /// <summary>
            /// Both loaders are async void and are not awaited, so the constructor returns before
            /// captions and products exist; bindings see null captions and an empty collection
            /// until they finish.
            /// </summary>
            public ProductService()
            {
                ProductsObservableCollection.CollectionChanged += ProductsObservableCollection_CollectionChanged;
                SettingService.Instance.LanguageChangedHandler += LanguageChangedEventHandler;
                _language = SettingService.Instance.Language;

                CompanyInformationInitAsync();
                ProductsInitAsync();
            }

            #region 公司信息
            private Dictionary<string, TitleModel> _companyInformationDictionary = new Dictionary<string, TitleModel>();

            private TitleModel GetInformationData
            {
                get
                {
                    // Keys are exact region codes. Any code without captions, such as "pt-BR",
                    // falls back to the en-US entry; null until the captions are loaded.
                    if (_companyInformationDictionary.ContainsKey(_language))
                    {
                        return _companyInformationDictionary[_language];
                    }
                    return _companyInformationDictionary.ContainsKey("en-US") ? _companyInformationDictionary["en-US"] : null;
                }
            }

            /// <summary>
            /// Null until CompanyInformationInitAsync has replaced the empty dictionary; each
            /// caption property below reads the same lookup.
            /// </summary>
            public string Developer
            {
                get
                {
                    return GetInformationData?.Developer;
                }
            }

            /// <summary>
            /// The *_Value properties hold fixed text that does not depend on the language, so the
            /// language handler does not re-raise them.
            /// </summary>
            public string Developer_Value
            {
                get
                {
                    return "Example Software Co., Ltd.";
                }
            }

            public string WebSite
            {
                get
                {
                    return GetInformationData?.WebSite;
                }
            }

            public string WebSite_Value
            {
                get
                {
                    return "https://www.product-site.example/cn";
                }
            }

            public string Email
            {
                get
                {
                    return GetInformationData?.Email;
                }
            }
            public string Email_Value
            {
                get
                {
                    return "support@product-site.example";
                }
            }

            public string Phone
            {
                get
                {
                    return GetInformationData?.Phone;
                }
            }
            public string Phone_Value
            {
                get
                {
                    return "+00 000 0000 0000";
                }
            }

            public string AppVersion
            {
                get
                {
                    return "v" + Assembly.GetEntryAssembly().GetName().Version.ToString();
                }
            }

            public string PrivacyPolicy
            {
                get
                {
                    return GetInformationData?.PrivacyPolicy;
                }
            }

            /// <summary>
            /// Only the exact code "zh-CN" selects the Chinese page; every other language,
            /// including "zh-TW", gets the English page.
            /// </summary>
            public string PrivacyPolicy_Value
            {
                get
                {
                    if (_language == "zh-CN")
                    {
                        return "https://www.product-site.example/moreapps/privacy_policy/dataRecovery/policy_cn.html";
                    }
                    else
                    {
                        return "https://www.product-site.example/moreapps/privacy_policy/dataRecovery/policy_en.html";
                    }
                }
            }

            public string UserAgreement
            {
                get
                {
                    return GetInformationData?.UserAgreement;
                }
            }

            /// <summary>
            /// Uses the same rule as PrivacyPolicy_Value: exact "zh-CN" gets the Chinese page, all
            /// else the English one.
            /// </summary>
            public string UserAgreement_Value
            {
                get
                {
                    if (_language == "zh-CN")
                    {
                        return "https://www.product-site.example/protocol/calculator/protocol_cn.html";
                    }
                    else
                    {
                        return "https://www.product-site.example/protocol/calculator/protocol_en.html";
                    }
                }
            }


            public string OurProducts
            {
                get
                {
                    return GetInformationData?.OurProducts;
                }
            }
            #endregion

            /// <summary>
            /// Read when the instance is created and then updated only by
            /// LanguageChangedEventHandler; it is the key used for caption lookups and the link
            /// choices.
            /// </summary>
            private string _language = SettingService.Instance.Language;

            private async void CompanyInformationInitAsync()
            {
                // Dictionary.Add throws on a duplicate key, so each region code may appear once.
                // Arguments follow the TitleModel constructor order: developer, website, email,
                // phone, privacy policy, user agreement, our products. The dictionary is filled off
                // the UI thread and only then replaces the empty one, so no caption is read while
                // it is written; the captions are then announced again.
                var dictionary = new Dictionary<string, TitleModel>();
                await Task.Run(() =>
                {
                    dictionary.Add("zh-CN", new TitleModel("开发者", "产品官网", "邮箱", "电话", "隐私政策", "用户协议", "我们的产品"));
                    dictionary.Add("en-US", new TitleModel("Developer", "Product official website", "Mailbox", "Phone", "Privacy Policy", "User Agreement", "Our products"));
                    dictionary.Add("fr-FR", new TitleModel("Les développeurs", "Site officiel du produit", "Boites aux lettres", "Téléphone", "Politique de confidentialité", "Accord de l'utilisateur", "Nos produits"));
                    dictionary.Add("de-DE", new TitleModel("Entwickler", "Produkt offizielle Website", "Briefkasten", "Telefon", "Datenschutz-Bestimmungen", "Nutzungsbedingungen", "Unsere Produkte"));
                    dictionary.Add("vi-VN", new TitleModel("Nhà phát triển", "Trang web chính thức của sản phẩm", "Hộp thư", "Điện thoại", "Chính sách bảo mật", "sự thỏa thuận của người dùng", "Sản phẩm của chúng tôi"));
                    dictionary.Add("pt-PT", new TitleModel("Desenvolvedores", "Site oficial do produto", "Caixa de correio", "telefone", "Política de Privacidade", "Termo de Acordo do Usuário", "Nossos produtos"));
                    dictionary.Add("ru-RU", new TitleModel("Разработчики", "Официальный сайт продукта", "Почтовый ящик", "Телефон", "политика конфиденциальности", "Пользовательское Соглашение", "Наши продукты"));
                    dictionary.Add("ja-JP", new TitleModel("開発者", "製品公式サイト", "メールボックス", "電話", "個人情報保護方針", "ユーザー規約", "当社の製品"));
                    dictionary.Add("es-ES", new TitleModel("Desarrolladores", "Sitio web oficial del producto", "Buzón", "Teléfono", "Política de privacidad", "Acuerdo del Usuario", "Nuestros productos"));
                    dictionary.Add("ko-KR", new TitleModel("개발자", "제품 공식 웹 사이트", "사서함", "전화", "개인 정보 정책", "사용자 동의", "우리의 제품"));
                    dictionary.Add("th-TH", new TitleModel("นักพัฒนา", "เว็บไซต์อย่างเป็นทางการของผลิตภัณฑ์", "ตู้จดหมาย", "โทรศัพท์", "นโยบายความเป็นส่วนตัว", "ข้อตกลงการใช้", "ผลิตภัณฑ์ของเรา"));
                });
                _companyInformationDictionary = dictionary;
                OnPropertyChanged(string.Empty);
            }

            /// <summary>
            /// Reads Products.json from the application's base directory, sets each product's name
            /// and description for the current language, and adds the products one by one to the
            /// bound collection.
            /// </summary>
            private async void ProductsInitAsync()
            {
                await Task.Run(() =>
                {
                    var jsonFile = AppDomain.CurrentDomain.BaseDirectory + @"\Products.json";
                    string jsonContent = File.ReadAllText(jsonFile);
                    // Deserialized as a JSON array of ProductModel; a missing file or malformed
                    // JSON throws inside the task.
                    var productModels = JsonConvert.DeserializeObject<IEnumerable<ProductModel>>(jsonContent);
                    // The language is read from the singleton at load time rather than from
                    // _language.
                    string currentLanguage = SettingService.Instance.Language;
                    foreach (var product in productModels)
                    {
                        // Keys are exact region codes; a product without an entry for the current
                        // language, or without an en-US entry for the fallback, throws
                        // KeyNotFoundException here.
                        if (product.MultiLanguageDictionary.ContainsKey(currentLanguage))
                        {
                            product.DisplayName = product.MultiLanguageDictionary[currentLanguage].DisplayName;
                            product.Description = product.MultiLanguageDictionary[currentLanguage].Description;
                        }
                        else
                        { 
                            product.DisplayName = product.MultiLanguageDictionary["en-US"].DisplayName;
                            product.Description = product.MultiLanguageDictionary["en-US"].Description;
                        }
                        // WPF requires a bound ObservableCollection to be changed on the
                        // dispatcher thread, so each add is marshalled there synchronously; each
                        // add raises CollectionChanged and so the property notification below.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            ProductsObservableCollection.Add(product);
                        });
                    }
                });
            }

            /// <summary>
            /// Re-announces the collection property on every add, so bindings on the property
            /// itself are refreshed as well.
            /// </summary>
            private void ProductsObservableCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            { 
                OnPropertyChanged("ProductsObservableCollection");
            }

            /// <summary>
            /// Stores the new region and re-raises every language-dependent caption and link
            /// property, then renames the loaded products in place.
            /// </summary>
            private void LanguageChangedEventHandler(string region)
            {
                _language = region;
                OnPropertyChanged("Developer");
                OnPropertyChanged("WebSite");
                OnPropertyChanged("Email");
                OnPropertyChanged("Phone");
                OnPropertyChanged("PrivacyPolicy");
                OnPropertyChanged("PrivacyPolicy_Value");
                OnPropertyChanged("UserAgreement");
                OnPropertyChanged("UserAgreement_Value");
                OnPropertyChanged("OurProducts");
                // Products not yet loaded are named in the current language when they load.
                if (ProductsObservableCollection.Count > 0)
                {
                    foreach (ProductModel product in ProductsObservableCollection)
                    {
                        // Same lookup as the loader: an exact region match, else the en-US entry;
                        // for "ja-JP" each product shows its Japanese name, for "it-IT" its
                        // English one.
                        if (product.MultiLanguageDictionary.ContainsKey(region))
                        {
                            // ProductModel raises its own PropertyChanged from these setters, so
                            // item templates update without replacing the items.
                            product.DisplayName = product.MultiLanguageDictionary[region].DisplayName;
                            product.Description = product.MultiLanguageDictionary[region].Description;
                        }
                        else
                        {
                            product.DisplayName = product.MultiLanguageDictionary["en-US"].DisplayName;
                            product.Description = product.MultiLanguageDictionary["en-US"].Description;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens a URL by handing it to Process.Start and reports whether the start succeeded.
        /// </summary>
        public class LinkService
        {
            public bool Link(string url)
            {
                try
                {
                    System.Diagnostics.Process.Start(url);
                    return true;
                }
                catch (Exception ex)
                {
                    // Any exception from Process.Start is reported only as a false result; the
                    // exception itself is not kept.
                    return false;
                }
            }
        }

        /// <summary>
        /// The seven captions of the About section for one language; CompanyInformationInitAsync
        /// stores one instance per region code.
        /// </summary>
        internal class TitleModel
        {
            /// <summary>
            /// 开发者
            /// </summary>
            public string Developer { get; set; }
            /// <summary>
            /// 产品官网
            /// </summary>
            public string WebSite { get; set; }
            /// <summary>
            /// 邮箱
            /// </summary>
            public string Email { get; set; }
            /// <summary>
            /// 电话
            /// </summary>
            public string Phone { get; set; }
            /// <summary>
            /// 隐私政策
            /// </summary>
            public string PrivacyPolicy { get; set; }
            /// <summary>
            /// 用户协议
            /// </summary>
            public string UserAgreement { get; set; }
            /// <summary>
            /// 我们的产品
            /// </summary>
            public string OurProducts { get; set; }

            /// <summary>
            /// Parameters are assigned in order, so a caller that swaps two arguments swaps those
            /// captions with no error.
            /// </summary>
            public TitleModel(
                string developer, 
                string website, 
                string email, 
                string phone,
                string privacyPolicy,
                string userAgreement,
                string ourProducts)
            {
                this.Developer = developer;
                this.WebSite = website;
                this.Email = email;
                this.Phone = phone;
                this.PrivacyPolicy = privacyPolicy;
                this.UserAgreement = userAgreement;
                this.OurProducts = ourProducts;
            }
        }

        /// <summary>
        /// One product from Products.json; the JSON supplies the link, the thumbnail and the
        /// per-language texts, while DisplayName and Description are set by ProductService from the
        /// current language.
        /// </summary>
        public class ProductModel : INotifyPropertyChanged
        {

            [JsonProperty("FieldName")]
            public string FieldName { get; set; }

            [JsonProperty("ProductHyperLink")]
            public string ProductHyperLink { get; set; }

            [JsonProperty("MultiLanguageDictionary")]
            public Dictionary<string, ProductInformationModel> MultiLanguageDictionary { get; set; }

            [JsonProperty("ThumbBase64")]
            public string ThumbBase64 { get; set; }

            public event PropertyChangedEventHandler PropertyChanged;

            private string _displayName;
            /// <summary>
            /// Every set raises PropertyChanged, even when the value does not change.
            /// </summary>
            public string DisplayName {
                get
                {
                    return _displayName;
                }
                set
                {
                    _displayName = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DisplayName"));
                }
            }

            private string _description;
            public string Description {
                get
                {
                    return _description;
                }
                set
                {
                    _description = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Description"));
                }
            }

            /// <summary>
            /// Decoded anew on every read, producing a new BitmapImage each time; null or
            /// whitespace text gives null, and text that is not valid Base64 makes Convert throw
            /// FormatException.
            /// </summary>
            public BitmapSource ThumbBitmapSource
            {
                get
                {
                    if (string.IsNullOrWhiteSpace(ThumbBase64))
                    {
                        return null;
                    }
                    var oImageBytes = Convert.FromBase64String(ThumbBase64); 
                    BitmapImage bitmap = new BitmapImage(); 
                    bitmap.BeginInit(); 
                    bitmap.StreamSource = new MemoryStream(oImageBytes); 
                    bitmap.EndInit(); 
                    return bitmap;
                }
            }
        }

        /// <summary>
        /// Name and description of a product in one language; stored as the values of
        /// ProductModel.MultiLanguageDictionary, keyed by region code.
        /// </summary>
        public class ProductInformationModel
        {
            /// <summary>
            /// 产品名称
            /// </summary>
            [JsonProperty("DisplayName")]
            public string DisplayName { get; set; }

            /// <summary>
            /// 产品详细描述
            /// </summary>
            [JsonProperty("Description")]
            public string Description { get; set; }
        }

        /// <summary>
        /// Source of LanguageList: each member's attribute gives the display name and region code,
        /// and its underlying value (0 for Chinese up to 10 for Portuguese) becomes Val. All eleven
        /// region codes also appear as keys in the caption dictionary, so each has its own
        /// captions.
        /// </summary>
        public enum LanguageType
        {
            [Language("简体中文", "zh-CN")]
            Chinese,
            [Language("English", "en-US")]
            English,
            [Language("日本語", "ja-JP")]
            Japanese,
            [Language("한국어", "ko-KR")]
            Korean,
            [Language("Русский", "ru-RU")]
            Russian,
            [Language("Français", "fr-FR")]
            French,
            [Language("Deutsche", "de-DE")]
            German,
            [Language("ไทย", "th-TH")]
            Thai,
            [Language("Tiếng Việt", "vi-VN")]
            Vietnamese,
            [Language("Español", "es-ES")]
            Spanish,
            [Language("Português", "pt-PT")]
            Portuguese,
        }
    }
}
