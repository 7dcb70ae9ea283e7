#pragma warning disable 1591

namespace Velledex.DeltaVMobile.D.Droid {
	public partial class Resource {

		public partial class Styleable {

			public static int[] ActionBar;
			
			public static int[] ActionBarLayout;
			
			public static int[] ActionMenuItemView;
			
			public static int[] ActionMenuView;
			
			public static int[] ActionMode;
			
			public static int[] ActivityChooserView;
			
			public static int[] AlertDialog;
			
			public static int[] AnimatedStateListDrawableCompat;
			
			public static int[] AnimatedStateListDrawableItem;
			
			public static int[] AnimatedStateListDrawableTransition;
			
			public static int[] AppBarLayout;
			
			public static int[] AppBarLayoutStates;
			
			public static int[] AppBarLayout_Layout;
			
			public static int[] AppCompatImageView;
			
			public static int[] AppCompatSeekBar;
			
			public static int[] AppCompatTextHelper;
			
			public static int[] AppCompatTextView;
			
			public static int[] AppCompatTheme;
			
			public static int[] BottomAppBar;
			
			public static int[] BottomNavigationView;
			
			public static int[] BottomSheetBehavior_Layout;
			
			public static int[] ButtonBarLayout;
			
			public static int[] CardView;
			
			public static int[] Chip;
			
			public static int[] ChipGroup;
			
			public static int[] CollapsingToolbarLayout;
			
			public static int[] CollapsingToolbarLayout_Layout;
			
			public static int[] ColorStateListItem;
			
			public static int[] CompoundButton;
			
			public static int[] CoordinatorLayout;
			
			public static int[] CoordinatorLayout_Layout;
			
			public static int[] DesignTheme;
			
			public static int[] DrawerArrowToggle;
			
			public static int[] FloatingActionButton;
			
			public static int[] FloatingActionButton_Behavior_Layout;
			
			public static int[] FlowLayout;
			
			public static int[] FontFamily;
			
			public static int[] FontFamilyFont;
			
			public static int[] ForegroundLinearLayout;
			
			public static int[] GradientColor;
			
			public static int[] GradientColorItem;
			
			public static int[] ItemsViewRendererTheme;
			
			public static int[] LinearLayoutCompat;
			
			public static int[] LinearLayoutCompat_Layout;
			
			public static int[] ListPopupWindow;
			
			public static int[] LoadingImageView;
			
			public static int[] MaterialButton;
			
			public static int[] MaterialCardView;
			
			public static int[] MaterialComponentsTheme;
			
			public static int[] MediaRouteButton;
			
			public static int[] MenuGroup;
			
			public static int[] MenuItem;
			
			public static int[] MenuView;
			
			public static int[] NavigationView;
			
			public static int[] PopupWindow;
			
			public static int[] PopupWindowBackgroundState;
			
			public static int[] RecycleListView;
			
			public static int[] RecyclerView;
			
			public static int[] SciChartHeatmapColourMap;
			
			public static int[] SciChartLegend;
			
			public static int[] ScrimInsetsFrameLayout;
			
			public static int[] ScrollingViewBehavior_Layout;
			
			public static int[] ScrollViewRendererTheme;
			
			public static int[] SearchView;
			
			public static int[] SignInButton;
			
			public static int[] Snackbar;
			
			public static int[] SnackbarLayout;
			
			public static int[] Spinner;
			
			public static int[] StateListDrawable;
			
			public static int[] StateListDrawableItem;
			
			public static int[] SwitchCompat;
			
			public static int[] TabItem;
			
			public static int[] TabLayout;
			
			public static int[] TextAppearance;
			
			public static int[] TextInputLayout;
			
			public static int[] ThemeEnforcement;
			
			public static int[] ThemeProvider;
			
			public static int[] Toolbar;
			
			public static int[] View;
			
			public static int[] ViewBackgroundHelper;
			
			public static int[] ViewStubCompat;
			
			static Styleable() {
				ActionBar = new int[] {
					0x7f030035,
					0x7f030036,
					0x7f030037,
					0x7f0300a3,
					0x7f0300a4,
					0x7f0300a5,
					0x7f0300a6,
					0x7f0300a7,
					0x7f0300a8,
					0x7f0300b7,
					0x7f0300c2,
					0x7f0300c3,
					0x7f0300ce,
					0x7f0300f9,
					0x7f0300fe,
					0x7f030103,
					0x7f030104,
					0x7f030106,
					0x7f030112,
					0x7f03011c,
					0x7f030144,
					0x7f030163,
					0x7f030174,
					0x7f030178,
					0x7f030179,
					0x7f0301b0,
					0x7f0301b3,
					0x7f0301fe,
					0x7f030209
					};
				ActionBarLayout = new int[] {
					0x010100b3
					};
				ActionMenuItemView = new int[] {
					0x0101013f
					};
				ActionMenuView = new int[] {
					-1
					};
				ActionMode = new int[] {
					0x7f030035,
					0x7f030036,
					0x7f03008c,
					0x7f0300f9,
					0x7f0301b3,
					0x7f030209
					};
				ActivityChooserView = new int[] {
					0x7f0300d3,
					0x7f030113
					};
				AlertDialog = new int[] {
					0x010100f2,
					0x7f03005a,
					0x7f03005b,
					0x7f03013b,
					0x7f03013c,
					0x7f030160,
					0x7f030198,
					0x7f030199
					};
				AnimatedStateListDrawableCompat = new int[] {
					0x0101011c,
					0x01010194,
					0x01010195,
					0x01010196,
					0x0101030c,
					0x0101030d
					};
				AnimatedStateListDrawableItem = new int[] {
					0x010100d0,
					0x01010199
					};
				AnimatedStateListDrawableTransition = new int[] {
					0x01010199,
					0x01010449,
					0x0101044a,
					0x0101044b
					};
				AppBarLayout = new int[] {
					0x010100d4,
					0x0101048f,
					0x01010540,
					0x7f0300ce,
					0x7f0300d4,
					0x7f030133
					};
				AppBarLayoutStates = new int[] {
					0x7f0301a6,
					0x7f0301a7,
					0x7f0301a8,
					0x7f0301a9
					};
				AppBarLayout_Layout = new int[] {
					0x7f030130,
					0x7f030131
					};
				AppCompatImageView = new int[] {
					0x01010119,
					0x7f0301a3,
					0x7f0301fc,
					0x7f0301fd
					};
				AppCompatSeekBar = new int[] {
					0x01010142,
					0x7f0301f6,
					0x7f0301f7,
					0x7f0301f8
					};
				AppCompatTextHelper = new int[] {
					0x01010034,
					0x0101016d,
					0x0101016e,
					0x0101016f,
					0x01010170,
					0x01010392,
					0x01010393
					};
				AppCompatTextView = new int[] {
					0x01010034,
					0x7f03002c,
					0x7f03002d,
					0x7f03002e,
					0x7f03002f,
					0x7f030030,
					0x7f0300e8,
					0x7f0300eb,
					0x7f030125,
					0x7f030136,
					0x7f0301d3
					};
				AppCompatTheme = new int[] {
					0x01010057,
					0x010100ae,
					0x7f030000,
					0x7f030001,
					0x7f030002,
					0x7f030003,
					0x7f030004,
					0x7f030005,
					0x7f030006,
					0x7f030007,
					0x7f030008,
					0x7f030009,
					0x7f03000a,
					0x7f03000b,
					0x7f03000c,
					0x7f03000e,
					0x7f03000f,
					0x7f030010,
					0x7f030011,
					0x7f030012,
					0x7f030013,
					0x7f030014,
					0x7f030015,
					0x7f030016,
					0x7f030017,
					0x7f030018,
					0x7f030019,
					0x7f03001a,
					0x7f03001b,
					0x7f03001c,
					0x7f03001d,
					0x7f03001e,
					0x7f030021,
					0x7f030022,
					0x7f030023,
					0x7f030024,
					0x7f030025,
					0x7f03002b,
					0x7f030046,
					0x7f030054,
					0x7f030055,
					0x7f030056,
					0x7f030057,
					0x7f030058,
					0x7f03005d,
					0x7f03005e,
					0x7f03006c,
					0x7f030071,
					0x7f030093,
					0x7f030094,
					0x7f030095,
					0x7f030096,
					0x7f030097,
					0x7f030098,
					0x7f030099,
					0x7f03009a,
					0x7f03009b,
					0x7f03009e,
					0x7f0300af,
					0x7f0300bf,
					0x7f0300c0,
					0x7f0300c1,
					0x7f0300c4,
					0x7f0300c6,
					0x7f0300c9,
					0x7f0300ca,
					0x7f0300cb,
					0x7f0300cc,
					0x7f0300cd,
					0x7f030103,
					0x7f030111,
					0x7f030139,
					0x7f03013a,
					0x7f03013d,
					0x7f03013e,
					0x7f03013f,
					0x7f030140,
					0x7f030141,
					0x7f030142,
					0x7f030143,
					0x7f03016b,
					0x7f03016c,
					0x7f03016d,
					0x7f030173,
					0x7f030175,
					0x7f03017c,
					0x7f03017d,
					0x7f03017e,
					0x7f03017f,
					0x7f030190,
					0x7f030191,
					0x7f030192,
					0x7f030193,
					0x7f0301a0,
					0x7f0301a1,
					0x7f0301b7,
					0x7f0301e1,
					0x7f0301e2,
					0x7f0301e3,
					0x7f0301e4,
					0x7f0301e6,
					0x7f0301e7,
					0x7f0301e8,
					0x7f0301e9,
					0x7f0301ec,
					0x7f0301ed,
					0x7f03020b,
					0x7f03020c,
					0x7f03020d,
					0x7f03020e,
					0x7f030215,
					0x7f030217,
					0x7f030218,
					0x7f030219,
					0x7f03021a,
					0x7f03021b,
					0x7f03021c,
					0x7f03021d,
					0x7f03021e,
					0x7f03021f,
					0x7f030220
					};
				BottomAppBar = new int[] {
					0x7f030038,
					0x7f0300dd,
					0x7f0300de,
					0x7f0300df,
					0x7f0300e0,
					0x7f0300ff
					};
				BottomNavigationView = new int[] {
					0x7f0300ce,
					0x7f030116,
					0x7f030118,
					0x7f03011a,
					0x7f03011b,
					0x7f03011f,
					0x7f030120,
					0x7f030121,
					0x7f030124,
					0x7f03015b
					};
				BottomSheetBehavior_Layout = new int[] {
					0x7f030040,
					0x7f030041,
					0x7f030043,
					0x7f030044
					};
				ButtonBarLayout = new int[] {
					0x7f030026
					};
				CardView = new int[] {
					0x0101013f,
					0x01010140,
					0x7f030065,
					0x7f030066,
					0x7f030067,
					0x7f030068,
					0x7f030069,
					0x7f03006a,
					0x7f0300a9,
					0x7f0300aa,
					0x7f0300ab,
					0x7f0300ac,
					0x7f0300ad
					};
				Chip = new int[] {
					0x01010034,
					0x010100ab,
					0x0101011f,
					0x0101014f,
					0x010101e5,
					0x7f03006e,
					0x7f03006f,
					0x7f030070,
					0x7f030072,
					0x7f030073,
					0x7f030074,
					0x7f030076,
					0x7f030077,
					0x7f030078,
					0x7f030079,
					0x7f03007a,
					0x7f03007b,
					0x7f030080,
					0x7f030081,
					0x7f030082,
					0x7f030085,
					0x7f030086,
					0x7f030087,
					0x7f030088,
					0x7f030089,
					0x7f03008a,
					0x7f03008b,
					0x7f0300fd,
					0x7f030107,
					0x7f03010b,
					0x7f030184,
					0x7f030196,
					0x7f0301ee,
					0x7f0301f0
					};
				ChipGroup = new int[] {
					0x7f03006d,
					0x7f03007c,
					0x7f03007d,
					0x7f03007e,
					0x7f03019a,
					0x7f03019b
					};
				CollapsingToolbarLayout = new int[] {
					0x7f03008f,
					0x7f030090,
					0x7f0300ae,
					0x7f0300d5,
					0x7f0300d6,
					0x7f0300d7,
					0x7f0300d8,
					0x7f0300d9,
					0x7f0300da,
					0x7f0300db,
					0x7f03018a,
					0x7f03018c,
					0x7f0301ab,
					0x7f0301fe,
					0x7f0301ff,
					0x7f03020a
					};
				CollapsingToolbarLayout_Layout = new int[] {
					0x7f03012b,
					0x7f03012c
					};
				ColorStateListItem = new int[] {
					0x010101a5,
					0x0101031f,
					0x7f030027
					};
				CompoundButton = new int[] {
					0x01010107,
					0x7f03005f,
					0x7f030060
					};
				CoordinatorLayout = new int[] {
					0x7f030122,
					0x7f0301aa
					};
				CoordinatorLayout_Layout = new int[] {
					0x010100b3,
					0x7f030128,
					0x7f030129,
					0x7f03012a,
					0x7f03012d,
					0x7f03012e,
					0x7f03012f
					};
				DesignTheme = new int[] {
					0x7f030049,
					0x7f03004a
					};
				DrawerArrowToggle = new int[] {
					0x7f030029,
					0x7f03002a,
					0x7f03003e,
					0x7f030092,
					0x7f0300c7,
					0x7f0300f6,
					0x7f03019f,
					0x7f0301f2
					};
				FloatingActionButton = new int[] {
					0x7f030038,
					0x7f030039,
					0x7f030045,
					0x7f0300ce,
					0x7f0300e1,
					0x7f0300e2,
					0x7f0300fd,
					0x7f030105,
					0x7f03014c,
					0x7f030177,
					0x7f030184,
					0x7f030196,
					0x7f030214
					};
				FloatingActionButton_Behavior_Layout = new int[] {
					0x7f03003f
					};
				FlowLayout = new int[] {
					0x7f03011d,
					0x7f030138
					};
				FontFamily = new int[] {
					0x7f0300ec,
					0x7f0300ed,
					0x7f0300ee,
					0x7f0300ef,
					0x7f0300f0,
					0x7f0300f1
					};
				FontFamilyFont = new int[] {
					0x01010532,
					0x01010533,
					0x0101053f,
					0x0101056f,
					0x01010570,
					0x7f0300ea,
					0x7f0300f2,
					0x7f0300f3,
					0x7f0300f4,
					0x7f030213
					};
				ForegroundLinearLayout = new int[] {
					0x01010109,
					0x01010200,
					0x7f0300f5
					};
				GradientColor = new int[] {
					0x0101019d,
					0x0101019e,
					0x010101a1,
					0x010101a2,
					0x010101a3,
					0x010101a4,
					0x01010201,
					0x0101020b,
					0x01010510,
					0x01010511,
					0x01010512,
					0x01010513
					};
				GradientColorItem = new int[] {
					0x010101a5,
					0x01010514
					};
				ItemsViewRendererTheme = new int[] {
					0x7f030091
					};
				LinearLayoutCompat = new int[] {
					0x010100af,
					0x010100c4,
					0x01010126,
					0x01010127,
					0x01010128,
					0x7f0300c3,
					0x7f0300c5,
					0x7f03014d,
					0x7f030195
					};
				LinearLayoutCompat_Layout = new int[] {
					0x010100b3,
					0x010100f4,
					0x010100f5,
					0x01010181
					};
				ListPopupWindow = new int[] {
					0x010102ac,
					0x010102ad
					};
				LoadingImageView = new int[] {
					0x7f030084,
					0x7f03010f,
					0x7f030110
					};
				MaterialButton = new int[] {
					0x010101b7,
					0x010101b8,
					0x010101b9,
					0x010101ba,
					0x7f030038,
					0x7f030039,
					0x7f0300b1,
					0x7f030106,
					0x7f030108,
					0x7f030109,
					0x7f03010a,
					0x7f03010c,
					0x7f03010d,
					0x7f030184,
					0x7f0301ac,
					0x7f0301ad
					};
				MaterialCardView = new int[] {
					0x7f0301ac,
					0x7f0301ad
					};
				MaterialComponentsTheme = new int[] {
					0x7f030049,
					0x7f03004a,
					0x7f030075,
					0x7f03007f,
					0x7f030083,
					0x7f030093,
					0x7f030094,
					0x7f03009a,
					0x7f03009b,
					0x7f03009d,
					0x7f0300cd,
					0x7f0300e9,
					0x7f030148,
					0x7f030149,
					0x7f030164,
					0x7f03018b,
					0x7f03019c,
					0x7f0301cf,
					0x7f0301d7,
					0x7f0301d8,
					0x7f0301d9,
					0x7f0301da,
					0x7f0301db,
					0x7f0301dc,
					0x7f0301dd,
					0x7f0301de,
					0x7f0301df,
					0x7f0301e0,
					0x7f0301e5,
					0x7f0301ea,
					0x7f0301eb,
					0x7f0301ef
					};
				MediaRouteButton = new int[] {
					0x0101013f,
					0x01010140,
					0x7f0300dc,
					0x7f030150
					};
				MenuGroup = new int[] {
					0x0101000e,
					0x010100d0,
					0x01010194,
					0x010101de,
					0x010101df,
					0x010101e0
					};
				MenuItem = new int[] {
					0x01010002,
					0x0101000e,
					0x010100d0,
					0x01010106,
					0x01010194,
					0x010101de,
					0x010101df,
					0x010101e1,
					0x010101e2,
					0x010101e3,
					0x010101e4,
					0x010101e5,
					0x0101026f,
					0x7f03000d,
					0x7f03001f,
					0x7f030020,
					0x7f030028,
					0x7f0300a2,
					0x7f03010c,
					0x7f03010d,
					0x7f030165,
					0x7f030194,
					0x7f03020f
					};
				MenuView = new int[] {
					0x010100ae,
					0x0101012c,
					0x0101012d,
					0x0101012e,
					0x0101012f,
					0x01010130,
					0x01010131,
					0x7f030176,
					0x7f0301ae
					};
				NavigationView = new int[] {
					0x010100d4,
					0x010100dd,
					0x0101011f,
					0x7f0300ce,
					0x7f0300f8,
					0x7f030116,
					0x7f030117,
					0x7f030119,
					0x7f03011b,
					0x7f03011e,
					0x7f030121,
					0x7f03015b
					};
				PopupWindow = new int[] {
					0x01010176,
					0x010102c9,
					0x7f030166
					};
				PopupWindowBackgroundState = new int[] {
					0x7f0301a5
					};
				RecycleListView = new int[] {
					0x7f030167,
					0x7f03016a
					};
				RecyclerView = new int[] {
					0x010100c4,
					0x010100f1,
					0x7f0300e3,
					0x7f0300e4,
					0x7f0300e5,
					0x7f0300e6,
					0x7f0300e7,
					0x7f030127,
					0x7f030183,
					0x7f03019e,
					0x7f0301a4
					};
				SciChartHeatmapColourMap = new int[] {
					0x010100c4
					};
				SciChartLegend = new int[] {
					0x010100c4
					};
				ScrimInsetsFrameLayout = new int[] {
					0x7f030114
					};
				ScrollingViewBehavior_Layout = new int[] {
					0x7f030042
					};
				ScrollViewRendererTheme = new int[] {
					0x7f03018d
					};
				SearchView = new int[] {
					0x010100da,
					0x0101011f,
					0x01010220,
					0x01010264,
					0x7f030085,
					0x7f0300a1,
					0x7f0300bc,
					0x7f0300f7,
					0x7f03010e,
					0x7f030126,
					0x7f03017a,
					0x7f03017b,
					0x7f03018e,
					0x7f03018f,
					0x7f0301af,
					0x7f0301b4,
					0x7f030216
					};
				SignInButton = new int[] {
					0x7f03005c,
					0x7f03009c,
					0x7f030189
					};
				Snackbar = new int[] {
					0x7f03019c,
					0x7f03019d
					};
				SnackbarLayout = new int[] {
					0x0101011f,
					0x7f0300ce,
					0x7f03014a
					};
				Spinner = new int[] {
					0x010100b2,
					0x01010176,
					0x0101017b,
					0x01010262,
					0x7f030174
					};
				StateListDrawable = new int[] {
					0x0101011c,
					0x01010194,
					0x01010195,
					0x01010196,
					0x0101030c,
					0x0101030d
					};
				StateListDrawableItem = new int[] {
					0x01010199
					};
				SwitchCompat = new int[] {
					0x01010124,
					0x01010125,
					0x01010142,
					0x7f030197,
					0x7f0301a2,
					0x7f0301b5,
					0x7f0301b6,
					0x7f0301b8,
					0x7f0301f3,
					0x7f0301f4,
					0x7f0301f5,
					0x7f030210,
					0x7f030211,
					0x7f030212
					};
				TabItem = new int[] {
					0x01010002,
					0x010100f2,
					0x0101014f
					};
				TabLayout = new int[] {
					0x7f0301b9,
					0x7f0301ba,
					0x7f0301bb,
					0x7f0301bc,
					0x7f0301bd,
					0x7f0301be,
					0x7f0301bf,
					0x7f0301c0,
					0x7f0301c1,
					0x7f0301c2,
					0x7f0301c3,
					0x7f0301c4,
					0x7f0301c5,
					0x7f0301c6,
					0x7f0301c7,
					0x7f0301c8,
					0x7f0301c9,
					0x7f0301ca,
					0x7f0301cb,
					0x7f0301cc,
					0x7f0301cd,
					0x7f0301ce,
					0x7f0301d0,
					0x7f0301d1,
					0x7f0301d2
					};
				TextAppearance = new int[] {
					0x01010095,
					0x01010096,
					0x01010097,
					0x01010098,
					0x0101009a,
					0x0101009b,
					0x01010161,
					0x01010162,
					0x01010163,
					0x01010164,
					0x010103ac,
					0x7f0300eb,
					0x7f0301d3
					};
				TextInputLayout = new int[] {
					0x0101009a,
					0x01010150,
					0x7f03004b,
					0x7f03004c,
					0x7f03004d,
					0x7f03004e,
					0x7f03004f,
					0x7f030050,
					0x7f030051,
					0x7f030052,
					0x7f030053,
					0x7f0300b2,
					0x7f0300b3,
					0x7f0300b4,
					0x7f0300b5,
					0x7f0300d1,
					0x7f0300d2,
					0x7f0300fa,
					0x7f0300fb,
					0x7f0300fc,
					0x7f030100,
					0x7f030101,
					0x7f030102,
					0x7f03016e,
					0x7f03016f,
					0x7f030170,
					0x7f030171,
					0x7f030172
					};
				ThemeEnforcement = new int[] {
					0x01010034,
					0x7f0300cf,
					0x7f0300d0
					};
				ThemeProvider = new int[] {
					0x7f030031,
					0x7f030032,
					0x7f030033,
					0x7f030034,
					0x7f03003a,
					0x7f03003b,
					0x7f03003c,
					0x7f03003d,
					0x7f030061,
					0x7f030062,
					0x7f030063,
					0x7f030064,
					0x7f03009f,
					0x7f0300a0,
					0x7f0300b6,
					0x7f0300b8,
					0x7f0300b9,
					0x7f0300ba,
					0x7f0300bb,
					0x7f0300bd,
					0x7f0300be,
					0x7f030123,
					0x7f030132,
					0x7f030134,
					0x7f030135,
					0x7f030137,
					0x7f030146,
					0x7f030147,
					0x7f03015c,
					0x7f03015d,
					0x7f03015e,
					0x7f03015f,
					0x7f030180,
					0x7f030181,
					0x7f030182,
					0x7f030185,
					0x7f030186,
					0x7f030187,
					0x7f030188,
					0x7f0301d4,
					0x7f0301d5,
					0x7f0301d6,
					0x7f0301f9,
					0x7f0301fa,
					0x7f0301fb,
					0x7f030208
					};
				Toolbar = new int[] {
					0x010100af,
					0x01010140,
					0x7f030059,
					0x7f03008d,
					0x7f03008e,
					0x7f0300a3,
					0x7f0300a4,
					0x7f0300a5,
					0x7f0300a6,
					0x7f0300a7,
					0x7f0300a8,
					0x7f030144,
					0x7f030145,
					0x7f03014b,
					0x7f030161,
					0x7f030162,
					0x7f030174,
					0x7f0301b0,
					0x7f0301b1,
					0x7f0301b2,
					0x7f0301fe,
					0x7f030200,
					0x7f030201,
					0x7f030202,
					0x7f030203,
					0x7f030204,
					0x7f030205,
					0x7f030206,
					0x7f030207
					};
				View = new int[] {
					0x01010000,
					0x010100da,
					0x7f030168,
					0x7f030169,
					0x7f0301f1
					};
				ViewBackgroundHelper = new int[] {
					0x010100d4,
					0x7f030038,
					0x7f030039
					};
				ViewStubCompat = new int[] {
					0x010100d0,
					0x010100f2,
					0x010100f3
					};
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Styleable() {
			}
		};
		
		public partial class Drawable {
			
			// aapt resource value: 0x7f070000
			public const int AppIcon = 2131165184;
			
			// aapt resource value: 0x7f070001
			public const int button_background = 2131165185;
			
			// aapt resource value: 0x7f070002
			public const int clicked_rectangle = 2131165186;
			
			// aapt resource value: 0x7f070003
			public const int launcher = 2131165187;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public partial class Id {
			
			// aapt resource value: 0x7f080000
			public const int toolbar = 2131230720;
			
			// aapt resource value: 0x7f080001
			public const int toolbar_title = 2131230721;
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public partial class Layout {
			
			// aapt resource value: 0x7f0a0000
			public const int Tabbar = 2131361792;
			
			// aapt resource value: 0x7f0a0001
			public const int Toolbar = 2131361793;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public partial class Style {
			
			// aapt resource value: 0x7f0c0000
			public const int MyTheme_Splash = 2131492864;
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
		
		public partial class Xml {
			
			// aapt resource value: 0x7f0d0000
			public const int network_security_config = 2131689472;
			
			// aapt resource value: 0x7f0d0001
			public const int provider_paths = 2131689473;
			
			static Xml() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml() {
			}
		}
	}
}
#pragma warning restore 1591
