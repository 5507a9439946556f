#pragma warning disable 1591

namespace SecureDrive.Droid {
    
    
    /// <summary>
    ///  Fornisce l'accesso alle risorse sulla base dell'applicazione.
    ///  </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
    public partial class Resource {
        
        static Resource() {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }
        
        public static void UpdateIdValues() {
            global::com.refractored.components.stickylistheaders.Resource.String.ApplicationName = global::SecureDrive.Droid.Resource.String.ApplicationName;
            global::com.refractored.components.stickylistheaders.Resource.String.Hello = global::SecureDrive.Droid.Resource.String.Hello;
            global::Xamarin.Forms.Platform.Resource.String.ApplicationName = global::SecureDrive.Droid.Resource.String.ApplicationName;
            global::Xamarin.Forms.Platform.Resource.String.Hello = global::SecureDrive.Droid.Resource.String.Hello;
        }
        
        public partial class Animation {
            
            public const int from_middle = 2130968576;
            public const int to_middle = 2130968577;
            
            static Animation() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Animation() {
            }
        }
        
        public partial class Attribute {
            
            static Attribute() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Attribute() {
            }
        }
        
        public partial class Color {
            
            public const int actionBarBackground = 2131230722;
            public const int actionBarForeground = 2131230723;
            public const int header_normal = 2131230720;
            public const int header_pressed = 2131230721;
            
            static Color() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Color() {
            }
        }
        
        public partial class Drawable {
            
            public const int _01 = 2130837504;
            public const int _02 = 2130837505;
            public const int _03 = 2130837506;
            public const int _04 = 2130837507;
            public const int _05 = 2130837508;
            public const int _06 = 2130837509;
            public const int _07 = 2130837510;
            public const int _08 = 2130837511;
            public const int _09 = 2130837512;
            public const int _10 = 2130837513;
            public const int _11 = 2130837514;
            public const int _12 = 2130837515;
            public const int _13 = 2130837516;
            public const int _14 = 2130837517;
            public const int _15 = 2130837518;
            public const int _16 = 2130837519;
            public const int _17 = 2130837520;
            public const int _18 = 2130837521;
            public const int _19 = 2130837522;
            public const int _20 = 2130837523;
            public const int _21 = 2130837524;
            public const int _22 = 2130837525;
            public const int _23 = 2130837526;
            public const int _24 = 2130837527;
            public const int _25 = 2130837528;
            public const int _26 = 2130837529;
            public const int _27 = 2130837530;
            public const int _28 = 2130837531;
            public const int _29 = 2130837532;
            public const int _30 = 2130837533;
            public const int _31 = 2130837534;
            public const int _ft__0000_pdf = 2130837535;
            public const int _ft__0001_csv = 2130837536;
            public const int _ft__0002_dat = 2130837537;
            public const int _ft__0003_xlr = 2130837538;
            public const int _ft__0004_xls = 2130837539;
            public const int _ft__0005_xlsx = 2130837540;
            public const int _ft__0006_ppt = 2130837541;
            public const int _ft__0007_pptx = 2130837542;
            public const int _ft__0008_pps = 2130837543;
            public const int _ft__0009_txt = 2130837544;
            public const int _ft__0010_doc = 2130837545;
            public const int _ft__0011_rtf = 2130837546;
            public const int _ft__0012_tex = 2130837547;
            public const int _ft__0013_docx = 2130837548;
            public const int _ft__0014_text = 2130837549;
            public const int _ft__0015_msg = 2130837550;
            public const int _ft__0016_wpd = 2130837551;
            public const int _ft__0017_wps = 2130837552;
            public const int _ft__0018_page = 2130837553;
            public const int _ft__0019_mp3 = 2130837554;
            public const int _ft__0020_m4a = 2130837555;
            public const int _ft__0021_waw = 2130837556;
            public const int _ft__0022_wma = 2130837557;
            public const int _ft__0023_mpa = 2130837558;
            public const int _ft__0024_iff = 2130837559;
            public const int _ft__0025_aif = 2130837560;
            public const int _ft__0026_ra = 2130837561;
            public const int _ft__0027_mid = 2130837562;
            public const int _ft__0028_m3v = 2130837563;
            public const int _ft__0029_e_3gp = 2130837564;
            public const int _ft__0030_swf = 2130837565;
            public const int _ft__0031_avi = 2130837566;
            public const int _ft__0032_asx = 2130837567;
            public const int _ft__0033_mp4 = 2130837568;
            public const int _ft__0034_e_3g2 = 2130837569;
            public const int _ft__0035_mpg = 2130837570;
            public const int _ft__0036_asf = 2130837571;
            public const int _ft__0037_vob = 2130837572;
            public const int _ft__0038_wmv = 2130837573;
            public const int _ft__0039_mov = 2130837574;
            public const int _ft__0040_srt = 2130837575;
            public const int _ft__0041_m4v = 2130837576;
            public const int _ft__0042_flv = 2130837577;
            public const int _ft__0043_rm = 2130837578;
            public const int _ft__0044_png = 2130837579;
            public const int _ft__0045_psd = 2130837580;
            public const int _ft__0046_psp = 2130837581;
            public const int _ft__0047_jpg = 2130837582;
            public const int _ft__0048_tif = 2130837583;
            public const int _ft__0049_tiff = 2130837584;
            public const int _ft__0050_gif = 2130837585;
            public const int _ft__0051_bmp = 2130837586;
            public const int _ft__0052_tga = 2130837587;
            public const int _ft__0053_thm = 2130837588;
            public const int _ft__0054_yuv = 2130837589;
            public const int _ft__0055_dds = 2130837590;
            public const int _ft__0056_pct = 2130837591;
            public const int _ft__0057_ai = 2130837592;
            public const int _ft__0058_eps = 2130837593;
            public const int _ft__0059_ps = 2130837594;
            public const int _ft__0060_svg = 2130837595;
            public const int _ft__0061_indd = 2130837596;
            public const int _ft__0062_db = 2130837597;
            public const int _ft__0063_dbf = 2130837598;
            public const int _ft__0064_mdb = 2130837599;
            public const int _ft__0065_pdb = 2130837600;
            public const int _ft__0066_sql = 2130837601;
            public const int _ft__0067_aacd = 2130837602;
            public const int _ft__0068_app = 2130837603;
            public const int _ft__0069_exe = 2130837604;
            public const int _ft__0070_com = 2130837605;
            public const int _ft__0071_bat = 2130837606;
            public const int _ft__0072_apk = 2130837607;
            public const int _ft__0073_jar = 2130837608;
            public const int _ft__0074_wsf = 2130837609;
            public const int _ft__0075_pif = 2130837610;
            public const int _ft__0076_vb = 2130837611;
            public const int _ft__0077_cgi = 2130837612;
            public const int _ft__0078_css = 2130837613;
            public const int _ft__0079_js = 2130837614;
            public const int _ft__0080_php = 2130837615;
            public const int _ft__0081_xhtml = 2130837616;
            public const int _ft__0082_htm = 2130837617;
            public const int _ft__0083_html = 2130837618;
            public const int _ft__0084_asp = 2130837619;
            public const int _ft__0085_cer = 2130837620;
            public const int _ft__0086_jsp = 2130837621;
            public const int _ft__0087_cfm = 2130837622;
            public const int _ft__0088_aspx = 2130837623;
            public const int _ft__0089_rss = 2130837624;
            public const int _ft__0090_csr = 2130837625;
            public const int _ft__0091_less = 2130837626;
            public const int _ft__0092_xml = 2130837627;
            public const int _ft__0093_otf = 2130837628;
            public const int _ft__0094_ttf = 2130837629;
            public const int _ft__0095_fon = 2130837630;
            public const int _ft__0096_fnt = 2130837631;
            public const int _ft__0097_eot = 2130837632;
            public const int _ft__0098_woff = 2130837633;
            public const int _ft__0099_zip = 2130837634;
            public const int _ft__0100_zipx = 2130837635;
            public const int _ft__0101_rar = 2130837636;
            public const int _ft__0102_targ = 2130837637;
            public const int _ft__0103_sitx = 2130837638;
            public const int _ft__0104_deb = 2130837639;
            public const int _ft__0105_e_7z = 2130837640;
            public const int _ft__0106_pkg = 2130837641;
            public const int _ft__0107_rmp = 2130837642;
            public const int _ft__0108_cbr = 2130837643;
            public const int _ft__0109_gz = 2130837644;
            public const int _ft__0110_dmg = 2130837645;
            public const int _ft__0111_cue = 2130837646;
            public const int _ft__0112_bin = 2130837647;
            public const int _ft__0113_iso = 2130837648;
            public const int _ft__0114_hdf = 2130837649;
            public const int _ft__0115_vcd = 2130837650;
            public const int _ft__0116_bak = 2130837651;
            public const int _ft__0117_tmp = 2130837652;
            public const int _ft__0118_ics = 2130837653;
            public const int _ft__0119_msi = 2130837654;
            public const int _ft__0120_cfg = 2130837655;
            public const int _ft__0121_ini = 2130837656;
            public const int _ft__0122_prf = 2130837657;
            public const int _ft__0123_log = 2130837658;
            public const int _ft__0124_tar = 2130837659;
            public const int _ft__0125_vcf = 2130837660;
            public const int _ft__0126_key = 2130837661;
            public const int _ft__0127_sdf = 2130837662;
            public const int _ft__0128_gbr = 2130837663;
            public const int _ft__0129_ged = 2130837664;
            public const int _ft__0130_Top = 2130837665;
            public const int _ft__0131_folder = 2130837666;
            public const int _ft__0132_file = 2130837667;
            public const int aggiungi = 2130837668;
            public const int AGO = 2130837669;
            public const int altro = 2130837670;
            public const int android_phone = 2130837671;
            public const int android_tablet = 2130837672;
            public const int annulla = 2130837673;
            public const int annullacond = 2130837674;
            public const int APR = 2130837675;
            public const int carica = 2130837676;
            public const int cb_checked = 2130837677;
            public const int cerca = 2130837678;
            public const int cond_scaduta = 2130837679;
            public const int condividiconlink = 2130837680;
            public const int copylink = 2130837681;
            public const int criptato = 2130837682;
            public const int delete = 2130837735;
            public const int DIC = 2130837683;
            public const int elimina = 2130837684;
            public const int eliminato = 2130837685;
            public const int FEB = 2130837686;
            public const int @file = 2130837687;
            public const int folder = 2130837736;
            public const int GEN = 2130837688;
            public const int GIU = 2130837689;
            public const int header_bg = 2130837690;
            public const int header_selector = 2130837691;
            public const int ic_action_camera = 2130837692;
            public const int ic_action_email = 2130837693;
            public const int ic_action_forward = 2130837694;
            public const int ic_action_new = 2130837695;
            public const int ic_action_overflow = 2130837696;
            public const int ic_action_search = 2130837697;
            public const int ic_action_settings = 2130837698;
            public const int ic_action_upload = 2130837699;
            public const int ic_back = 2130837737;
            public const int ic_launcher = 2130837700;
            public const int ic_selected = 2130837738;
            public const int ic_spinner = 2130837701;
            public const int Icon = 2130837702;
            public const int icon = 2130837739;
            public const int indietro = 2130837703;
            public const int info = 2130837704;
            public const int inviafile = 2130837705;
            public const int ipad = 2130837706;
            public const int iphone = 2130837707;
            public const int linux = 2130837708;
            public const int local = 2130837709;
            public const int LUG = 2130837710;
            public const int mac = 2130837711;
            public const int MAG = 2130837712;
            public const int MAR = 2130837713;
            public const int modificato = 2130837714;
            public const int move = 2130837740;
            public const int NOV = 2130837715;
            public const int ok = 2130837716;
            public const int OTT = 2130837717;
            public const int rename = 2130837718;
            public const int rinnovacond = 2130837719;
            public const int scarica = 2130837720;
            public const int scattafoto = 2130837721;
            public const int SecureDrive = 2130837722;
            public const int securesync = 2130837723;
            public const int securevault = 2130837724;
            public const int send = 2130837741;
            public const int SET = 2130837725;
            public const int splash = 2130837726;
            public const int SplashScreen = 2130837727;
            public const int sposta = 2130837728;
            public const int valido = 2130837729;
            public const int visual = 2130837730;
            public const int web = 2130837731;
            public const int windows_pc = 2130837732;
            public const int windows_phone = 2130837733;
            public const int windows_tablet = 2130837734;
            
            static Drawable() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Drawable() {
            }
        }
        
        public partial class Id {
            
            public const int CheckedItem = 2131427328;
            public const int Data = 2131427334;
            public const int FolderCellRL = 2131427362;
            public const int FolderImage = 2131427382;
            public const int FolderText = 2131427383;
            public const int IconMenu = 2131427361;
            public const int IconMenuClient = 2131427335;
            public const int LabelDetail = 2131427346;
            public const int NameClient = 2131427332;
            public const int NameFile = 2131427359;
            public const int Platform = 2131427333;
            public const int SelectItem = 2131427358;
            public const int Text = 2131427337;
            public const int UpdateDate = 2131427360;
            public const int UpdateText = 2131427384;
            public const int actionBack = 2131427348;
            public const int action_MySecureDrive = 2131427385;
            public const int action_Settings = 2131427386;
            public const int action_ShowAll = 2131427387;
            public const int action_create = 2131427355;
            public const int action_multiselect_delete = 2131427388;
            public const int action_multiselect_email = 2131427389;
            public const int action_multiselect_move = 2131427390;
            public const int action_my_securedrive = 2131427372;
            public const int action_overflow = 2131427369;
            public const int action_photo = 2131427356;
            public const int action_search = 2131427368;
            public const int action_settings = 2131427371;
            public const int action_share = 2131427370;
            public const int action_upload = 2131427354;
            public const int bodyDettaglio = 2131427391;
            public const int bottomLayout = 2131427353;
            public const int btnFolder = 2131427392;
            public const int btnLayoutFolder = 2131427393;
            public const int btnLoad = 2131427394;
            public const int btnTakePhoto = 2131427395;
            public const int cancel = 2131427381;
            public const int clientSessionList = 2131427330;
            public const int client_list_fragment = 2131427329;
            public const int condividi = 2131427374;
            public const int contentFrame = 2131427396;
            public const int content_frame = 2131427397;
            public const int delete = 2131427378;
            public const int detailImage = 2131427340;
            public const int detailNotAvailable = 2131427341;
            public const int detail_not_available = 2131427398;
            public const int elimina = 2131427377;
            public const int empty_view_file_shared_folder = 2131427399;
            public const int file_browser_fragment = 2131427366;
            public const int file_header = 2131427400;
            public const int file_list_fragment = 2131427365;
            public const int file_picker_image = 2131427350;
            public const int file_picker_text = 2131427351;
            public const int file_picker_updateDate = 2131427352;
            public const int files_fragment = 2131427401;
            public const int footerGiu = 2131427402;
            public const int headerID = 2131427363;
            public const int iconDetail = 2131427345;
            public const int iconLabelDetail = 2131427344;
            public const int imageIconSecureDrive = 2131427336;
            public const int img = 2131427403;
            public const int info_download_path_search_layout = 2131427404;
            public const int ivFileIcon = 2131427405;
            public const int ivFlip = 2131427406;
            public const int labelDetail = 2131427407;
            public const int layoutClientRow = 2131427331;
            public const int layoutDetail = 2131427339;
            public const int linkcopy = 2131427380;
            public const int list = 2131427357;
            public const int nameRename = 2131427408;
            public const int overPanel = 2131427342;
            public const int popup_menu_file_delete = 2131427409;
            public const int popup_menu_file_move = 2131427410;
            public const int popup_menu_file_rename = 2131427411;
            public const int popup_menu_file_rename_details = 2131427412;
            public const int popup_menu_file_share = 2131427413;
            public const int popup_menu_file_sharing_copy_link_details = 2131427414;
            public const int popup_menu_file_sharing_delete = 2131427415;
            public const int popup_menu_file_sharing_delete_details = 2131427416;
            public const int popup_menu_file_sharing_renew = 2131427417;
            public const int primoPlusSeconda = 2131427418;
            public const int progressBar = 2131427343;
            public const int progressBarRemove = 2131427419;
            public const int renameEditText = 2131427367;
            public const int renew = 2131427379;
            public const int rinomina = 2131427376;
            public const int scollega = 2131427373;
            public const int seePreview = 2131427420;
            public const int sposta = 2131427375;
            public const int stickyList = 2131427421;
            public const int textHeader = 2131427364;
            public const int title = 2131427338;
            public const int topLayout = 2131427347;
            public const int tv_FileListDate = 2131427422;
            public const int tv_FileListName = 2131427423;
            public const int txtEmptyView = 2131427424;
            public const int txtMessage = 2131427349;
            
            static Id() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Id() {
            }
        }
        
        public partial class Layout {
            
            public const int BrowserFileLayout = 2130903055;
            public const int @checked = 2130903040;
            public const int Client = 2130903041;
            public const int ClientFragment = 2130903056;
            public const int ClientList = 2130903042;
            public const int ClientListLayout = 2130903057;
            public const int ClientRow = 2130903043;
            public const int customActionBar = 2130903044;
            public const int Detail = 2130903045;
            public const int emptyList = 2130903046;
            public const int file_picker_list_item = 2130903047;
            public const int FileList = 2130903048;
            public const int FileListFrag = 2130903058;
            public const int FilePage = 2130903059;
            public const int FileRow = 2130903049;
            public const int FolderCell = 2130903050;
            public const int FolderRowViewTablet = 2130903060;
            public const int header = 2130903051;
            public const int list_item_file = 2130903061;
            public const int Main = 2130903052;
            public const int MainBrowser = 2130903053;
            public const int Preview_Detail = 2130903062;
            public const int Rename = 2130903063;
            public const int renamePage = 2130903054;
            
            static Layout() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Layout() {
            }
        }
        
        public partial class Menu {
            
            public const int actionbar_menu = 2131361795;
            public const int actionBarMenu = 2131361792;
            public const int clientMenu = 2131361793;
            public const int main_menu = 2131361794;
            public const int popup_menu_file = 2131361796;
            
            static Menu() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Menu() {
            }
        }
        
        public partial class Raw {
            
            public const int SecureDrive = 2131099648;
            
            static Raw() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Raw() {
            }
        }
        
        public partial class String {
            
            public const int ApplicationName = 2131165185;
            public const int Hello = 2131165184;
            public const int Passhrase = 2131165204;
            public const int action_create = 2131165195;
            public const int action_file_home = 2131165212;
            public const int action_file_view = 2131165213;
            public const int action_multiselect_delete = 2131165214;
            public const int action_multiselect_email = 2131165215;
            public const int action_multiselect_move = 2131165216;
            public const int action_photo = 2131165196;
            public const int action_search = 2131165192;
            public const int action_settings = 2131165193;
            public const int action_upload = 2131165194;
            public const int browserFile = 2131165187;
            public const int clientAuthorized = 2131165188;
            public const int condividi = 2131165202;
            public const int condivisione = 2131165203;
            public const int detail = 2131165190;
            public const int elimina = 2131165205;
            public const int files_empty_view = 2131165217;
            public const int label_sync_in_progress = 2131165218;
            public const int label_title_mysecuredrive = 2131165219;
            public const int listViewEmpty = 2131165199;
            public const int listViewEmptySearch = 2131165200;
            public const int listViewEmptyShared = 2131165201;
            public const int list_file_empty = 2131165220;
            public const int myFile = 2131165186;
            public const int mySecureDrive = 2131165191;
            public const int operationStatus_onGoing = 2131165221;
            public const int operationsLoading = 2131165208;
            public const int rinomina = 2131165206;
            public const int search_app_name = 2131165198;
            public const int search_hint = 2131165197;
            public const int sessionActive = 2131165189;
            public const int shares_empty_view = 2131165222;
            public const int sharing = 2131165210;
            public const int sposta = 2131165207;
            public const int tapForDownload = 2131165209;
            public const int viewAll = 2131165211;
            
            static String() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private String() {
            }
        }
        
        public partial class Style {
            
            public const int CustomActionBarTheme = 2131296258;
            public const int CustomActionBarTheme_ActionBar = 2131296259;
            public const int CustomActionBarTheme_ActionBar_SubTitleTextStyle = 2131296261;
            public const int CustomActionBarTheme_ActionBar_Text = 2131296260;
            public const int CustomDialogTheme = 2131296257;
            public const int CustomLoadingDialogTheme = 2131296262;
            public const int Theme_Splash = 2131296256;
            
            static Style() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Style() {
            }
        }
        
        public partial class Xml {
            
            public const int file_paths = 2131034112;
            
            static Xml() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Xml() {
            }
        }
    }
}
#pragma warning restore 1591
