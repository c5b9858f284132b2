#pragma warning disable 1591

namespace PrinoTec.Shared {
	
	
	public partial class Resource {
		
		public partial class Id {
			
			static Id() {
				accelerate = 2131230743;
				accessibility_action_clickable_span = 2131230744;
				accessibility_custom_action_0 = 2131230745;
				accessibility_custom_action_1 = 2131230746;
				accessibility_custom_action_10 = 2131230747;
				accessibility_custom_action_11 = 2131230748;
				accessibility_custom_action_12 = 2131230749;
				accessibility_custom_action_13 = 2131230750;
				accessibility_custom_action_14 = 2131230751;
				accessibility_custom_action_15 = 2131230752;
				accessibility_custom_action_16 = 2131230753;
				accessibility_custom_action_17 = 2131230754;
				accessibility_custom_action_18 = 2131230755;
				accessibility_custom_action_19 = 2131230756;
				accessibility_custom_action_2 = 2131230757;
				accessibility_custom_action_20 = 2131230758;
				accessibility_custom_action_21 = 2131230759;
				accessibility_custom_action_22 = 2131230760;
				accessibility_custom_action_23 = 2131230761;
				accessibility_custom_action_24 = 2131230762;
				accessibility_custom_action_25 = 2131230763;
				accessibility_custom_action_26 = 2131230764;
				accessibility_custom_action_27 = 2131230765;
				accessibility_custom_action_28 = 2131230766;
				accessibility_custom_action_29 = 2131230767;
				accessibility_custom_action_3 = 2131230768;
				accessibility_custom_action_30 = 2131230769;
				accessibility_custom_action_31 = 2131230770;
				accessibility_custom_action_4 = 2131230771;
				accessibility_custom_action_5 = 2131230772;
				accessibility_custom_action_6 = 2131230773;
				accessibility_custom_action_7 = 2131230774;
				accessibility_custom_action_8 = 2131230775;
				accessibility_custom_action_9 = 2131230776;
				action0 = 2131230777;
				actionDown = 2131230778;
				actionDownUp = 2131230779;
				actions = 2131230798;
				actionUp = 2131230780;
				action_bar = 2131230781;
				action_bar_activity_content = 2131230782;
				action_bar_container = 2131230783;
				action_bar_root = 2131230784;
				action_bar_spinner = 2131230785;
				action_bar_subtitle = 2131230786;
				action_bar_title = 2131230787;
				action_container = 2131230788;
				action_context_bar = 2131230789;
				action_divider = 2131230790;
				action_image = 2131230791;
				action_menu_divider = 2131230792;
				action_menu_presenter = 2131230793;
				action_mode_bar = 2131230794;
				action_mode_bar_stub = 2131230795;
				action_mode_close_button = 2131230796;
				action_text = 2131230797;
				activity_chooser_view_content = 2131230799;
				@add = 2131230800;
				alertTitle = 2131230801;
				aligned = 2131230802;
				all = 2131230803;
				allStates = 2131230804;
				ALT = 2131230720;
				always = 2131230805;
				animateToEnd = 2131230806;
				animateToStart = 2131230807;
				anticipate = 2131230809;
				antiClockwise = 2131230808;
				arc = 2131230810;
				asConfigured = 2131230811;
				@async = 2131230812;
				auto = 2131230813;
				autoComplete = 2131230814;
				autoCompleteToEnd = 2131230815;
				autoCompleteToStart = 2131230816;
				barrier = 2131230817;
				baseline = 2131230818;
				beginning = 2131230820;
				beginOnFirstDraw = 2131230819;
				bestChoice = 2131230821;
				Block = 2131230723;
				blocking = 2131230822;
				bottom = 2131230823;
				bottomtab_navarea = 2131230824;
				bottomtab_tabbar = 2131230825;
				BOTTOM_END = 2131230721;
				BOTTOM_START = 2131230722;
				bounce = 2131230826;
				bounceBoth = 2131230827;
				bounceEnd = 2131230828;
				bounceStart = 2131230829;
				browser_actions_header_text = 2131230830;
				browser_actions_menu_items = 2131230833;
				browser_actions_menu_item_icon = 2131230831;
				browser_actions_menu_item_text = 2131230832;
				browser_actions_menu_view = 2131230834;
				buttonPanel = 2131230835;
				cache_measures = 2131230836;
				cancel_action = 2131230837;
				cancel_button = 2131230838;
				carryVelocity = 2131230839;
				center = 2131230840;
				center_horizontal = 2131230841;
				center_vertical = 2131230842;
				chain = 2131230843;
				chains = 2131230844;
				chart_data_point_content_container = 2131230845;
				chart_tooltip_category = 2131230846;
				chart_tooltip_pointer = 2131230847;
				chart_tooltip_value = 2131230848;
				checkbox = 2131230849;
				@checked = 2131230850;
				chip = 2131230851;
				chip1 = 2131230852;
				chip2 = 2131230853;
				chip3 = 2131230854;
				chip_group = 2131230855;
				chronometer = 2131230856;
				circle_center = 2131230857;
				clear_text = 2131230858;
				clip_horizontal = 2131230859;
				clip_vertical = 2131230860;
				clockwise = 2131230861;
				closest = 2131230862;
				collapseActionView = 2131230863;
				confirm_button = 2131230864;
				constraint = 2131230865;
				container = 2131230866;
				content = 2131230867;
				contentPanel = 2131230868;
				contiguous = 2131230869;
				continuousVelocity = 2131230870;
				coordinator = 2131230871;
				cos = 2131230872;
				counterclockwise = 2131230873;
				CTRL = 2131230724;
				currentState = 2131230874;
				custom = 2131230875;
				customPanel = 2131230876;
				cut = 2131230877;
				data_form_autocomplete_editor = 2131230878;
				data_form_checkbox_editor = 2131230879;
				data_form_date_editor = 2131230880;
				data_form_decimal_editor = 2131230881;
				data_form_editor_container = 2131230882;
				data_form_editor_group_container = 2131230883;
				data_form_editor_image = 2131230884;
				data_form_expandable_group_expand_button = 2131230885;
				data_form_group_header = 2131230886;
				data_form_group_header_container = 2131230887;
				data_form_header_container = 2131230888;
				data_form_integer_editor = 2131230889;
				data_form_list_editor = 2131230890;
				data_form_number_picker_editor = 2131230891;
				data_form_radio_group = 2131230893;
				data_form_rad_autocomplete_editor = 2131230892;
				data_form_root_layout = 2131230894;
				data_form_seekbar_editor = 2131230895;
				data_form_spinner_editor = 2131230896;
				data_form_switch_editor = 2131230897;
				data_form_text_editor = 2131230898;
				data_form_text_viewer = 2131230899;
				data_form_text_viewer_header = 2131230900;
				data_form_time_editor = 2131230901;
				data_form_toggle_editor = 2131230902;
				data_form_validation_container = 2131230903;
				data_form_validation_icon = 2131230904;
				data_form_validation_message_view = 2131230905;
				datesContainer = 2131230907;
				date_picker_actions = 2131230906;
				decelerate = 2131230908;
				decelerateAndComplete = 2131230909;
				decor_content_parent = 2131230910;
				default_activity_button = 2131230911;
				deltaRelative = 2131230912;
				dependency_ordering = 2131230913;
				design_bottom_sheet = 2131230914;
				design_menu_item_action_area = 2131230915;
				design_menu_item_action_area_stub = 2131230916;
				design_menu_item_text = 2131230917;
				design_navigation_view = 2131230918;
				dialog_button = 2131230919;
				dimensions = 2131230920;
				direct = 2131230921;
				disableHome = 2131230922;
				disableIntraAutoTransition = 2131230923;
				disablePostScroll = 2131230924;
				disableScroll = 2131230925;
				disjoint = 2131230926;
				dragAnticlockwise = 2131230927;
				dragClockwise = 2131230928;
				dragDown = 2131230929;
				dragEnd = 2131230930;
				dragLeft = 2131230931;
				dragRight = 2131230932;
				dragStart = 2131230933;
				dragUp = 2131230934;
				dropdown_menu = 2131230935;
				easeIn = 2131230936;
				easeInOut = 2131230937;
				easeOut = 2131230938;
				east = 2131230939;
				edit_query = 2131230940;
				elastic = 2131230941;
				end = 2131230942;
				endToStart = 2131230943;
				end_padder = 2131230944;
				end_time_textview = 2131230945;
				enterAlways = 2131230946;
				enterAlwaysCollapsed = 2131230947;
				event_details = 2131230948;
				event_title = 2131230949;
				exitUntilCollapsed = 2131230950;
				expanded_menu = 2131230952;
				expand_activities_button = 2131230951;
				fade = 2131230953;
				fill = 2131230954;
				filled = 2131230957;
				fill_horizontal = 2131230955;
				fill_vertical = 2131230956;
				fitToContents = 2131230958;
				@fixed = 2131230959;
				flip = 2131230960;
				floating = 2131230961;
				flyoutcontent_appbar = 2131230962;
				forever = 2131230963;
				fragment_container_view_tag = 2131230964;
				frost = 2131230965;
				FUNCTION = 2131230725;
				ghost_view = 2131230966;
				ghost_view_holder = 2131230967;
				gone = 2131230968;
				graph = 2131230969;
				graph_wrap = 2131230970;
				groupHeaderCollapseImage = 2131230971;
				groupHeaderText = 2131230972;
				grouping = 2131230974;
				groups = 2131230975;
				group_divider = 2131230973;
				guideline = 2131230976;
				header_title = 2131230977;
				hideable = 2131230978;
				home = 2131230979;
				homeAsUp = 2131230980;
				honorRequest = 2131230981;
				horizontal = 2131230982;
				horizontal_only = 2131230983;
				icon = 2131230984;
				icon_frame = 2131230985;
				icon_group = 2131230986;
				ifRoom = 2131230987;
				ignore = 2131230988;
				ignoreRequest = 2131230989;
				image = 2131230990;
				imageView = 2131230991;
				immediateStop = 2131230992;
				included = 2131230993;
				info = 2131230994;
				Inline = 2131230726;
				inline_event_end = 2131230995;
				inline_event_start = 2131230996;
				inline_event_title = 2131230997;
				invisible = 2131230998;
				inward = 2131230999;
				italic = 2131231000;
				item_touch_helper_previous_elevation = 2131231001;
				jumpToEnd = 2131231002;
				jumpToStart = 2131231003;
				labeled = 2131231004;
				layout = 2131231005;
				left = 2131231006;
				leftToRight = 2131231007;
				legacy = 2131231008;
				line1 = 2131231009;
				line3 = 2131231010;
				linear = 2131231011;
				listMode = 2131231012;
				list_item = 2131231013;
				main_appbar = 2131231014;
				main_tablayout = 2131231015;
				main_toolbar = 2131231016;
				main_viewpager = 2131231017;
				masked = 2131231018;
				match_constraint = 2131231019;
				match_parent = 2131231020;
				material_clock_display = 2131231021;
				material_clock_face = 2131231022;
				material_clock_hand = 2131231023;
				material_clock_period_am_button = 2131231024;
				material_clock_period_pm_button = 2131231025;
				material_clock_period_toggle = 2131231026;
				material_hour_text_input = 2131231027;
				material_hour_tv = 2131231028;
				material_label = 2131231029;
				material_minute_text_input = 2131231030;
				material_minute_tv = 2131231031;
				material_textinput_timepicker = 2131231032;
				material_timepicker_cancel_button = 2131231033;
				material_timepicker_container = 2131231034;
				material_timepicker_edit_text = 2131231035;
				material_timepicker_mode_button = 2131231036;
				material_timepicker_ok_button = 2131231037;
				material_timepicker_view = 2131231038;
				material_value_index = 2131231039;
				media_actions = 2131231040;
				media_controller_compat_view_tag = 2131231041;
				message = 2131231042;
				META = 2131230727;
				middle = 2131231043;
				mini = 2131231044;
				Month = 2131230728;
				month_grid = 2131231045;
				month_navigation_bar = 2131231046;
				month_navigation_fragment_toggle = 2131231047;
				month_navigation_next = 2131231048;
				month_navigation_previous = 2131231049;
				month_title = 2131231050;
				motion_base = 2131231051;
				mtrl_anchor_parent = 2131231052;
				mtrl_calendar_days_of_week = 2131231054;
				mtrl_calendar_day_selector_frame = 2131231053;
				mtrl_calendar_frame = 2131231055;
				mtrl_calendar_main_pane = 2131231056;
				mtrl_calendar_months = 2131231057;
				mtrl_calendar_selection_frame = 2131231058;
				mtrl_calendar_text_input_frame = 2131231059;
				mtrl_calendar_year_selector_frame = 2131231060;
				mtrl_card_checked_layer_id = 2131231061;
				mtrl_child_content_container = 2131231062;
				mtrl_internal_children_alpha_tag = 2131231063;
				mtrl_motion_snapshot_view = 2131231064;
				mtrl_picker_fullscreen = 2131231065;
				mtrl_picker_header = 2131231066;
				mtrl_picker_header_selection_text = 2131231067;
				mtrl_picker_header_title_and_selection = 2131231068;
				mtrl_picker_header_toggle = 2131231069;
				mtrl_picker_text_input_date = 2131231070;
				mtrl_picker_text_input_range_end = 2131231071;
				mtrl_picker_text_input_range_start = 2131231072;
				mtrl_picker_title_text = 2131231073;
				mtrl_view_tag_bottom_padding = 2131231074;
				multiday_textview = 2131231075;
				Multiple = 2131230729;
				multiply = 2131231076;
				navigationItemText = 2131231079;
				navigation_bar_item_icon_view = 2131231080;
				navigation_bar_item_labels_group = 2131231081;
				navigation_bar_item_large_label_view = 2131231082;
				navigation_bar_item_small_label_view = 2131231083;
				navigation_header_container = 2131231084;
				navItemsLayout = 2131231077;
				nav_controller_view_tag = 2131231078;
				never = 2131231085;
				neverCompleteToEnd = 2131231086;
				neverCompleteToStart = 2131231087;
				none = 2131231090;
				None = 2131230731;
				normal = 2131231091;
				north = 2131231092;
				noScroll = 2131231088;
				noState = 2131231089;
				notification_background = 2131231093;
				notification_main_column = 2131231094;
				notification_main_column_container = 2131231095;
				NO_DEBUG = 2131230730;
				number_picker_minus = 2131231096;
				number_picker_plus = 2131231097;
				number_picker_root = 2131231098;
				number_picker_view = 2131231099;
				off = 2131231100;
				on = 2131231101;
				outline = 2131231102;
				outward = 2131231103;
				overshoot = 2131231104;
				packed = 2131231105;
				parallax = 2131231106;
				parent = 2131231107;
				parentPanel = 2131231108;
				parentRelative = 2131231109;
				parent_matrix = 2131231110;
				password_toggle = 2131231111;
				path = 2131231112;
				pathRelative = 2131231113;
				peekHeight = 2131231114;
				percent = 2131231115;
				pin = 2131231116;
				popup_event_time = 2131231117;
				popup_event_title = 2131231118;
				position = 2131231119;
				postLayout = 2131231120;
				progress_circular = 2131231121;
				progress_horizontal = 2131231122;
				radio = 2131231123;
				Range = 2131230732;
				ratio = 2131231124;
				rectangles = 2131231125;
				recycler_view = 2131231126;
				reverseSawtooth = 2131231127;
				right = 2131231128;
				rightToLeft = 2131231129;
				right_icon = 2131231130;
				right_side = 2131231131;
				rounded = 2131231132;
				row_index_key = 2131231133;
				save_non_transition_alpha = 2131231134;
				save_overlay_view = 2131231135;
				sawtooth = 2131231136;
				scale = 2131231137;
				screen = 2131231138;
				scroll = 2131231139;
				scrollable = 2131231143;
				scrollIndicatorDown = 2131231140;
				scrollIndicatorUp = 2131231141;
				scrollView = 2131231142;
				search_badge = 2131231144;
				search_bar = 2131231145;
				search_button = 2131231146;
				search_close_btn = 2131231147;
				search_edit_frame = 2131231148;
				search_go_btn = 2131231149;
				search_mag_icon = 2131231150;
				search_plate = 2131231151;
				search_src_text = 2131231152;
				search_voice_btn = 2131231153;
				seekbar = 2131231154;
				seekbar_value = 2131231155;
				segmented = 2131231156;
				selected = 2131231158;
				selection_type = 2131231159;
				select_dialog_listview = 2131231157;
				sharedValueSet = 2131231160;
				sharedValueUnset = 2131231161;
				shellcontent_appbar = 2131231162;
				shellcontent_toolbar = 2131231163;
				SHIFT = 2131230733;
				shortcut = 2131231164;
				showCustom = 2131231165;
				showHome = 2131231166;
				showTitle = 2131231167;
				SHOW_ALL = 2131230734;
				SHOW_PATH = 2131230735;
				SHOW_PROGRESS = 2131230736;
				sin = 2131231168;
				Single = 2131230738;
				skipCollapsed = 2131231169;
				skipped = 2131231170;
				slide = 2131231171;
				sliding_tabs = 2131231172;
				snackbar_action = 2131231173;
				snackbar_text = 2131231174;
				snap = 2131231175;
				snapMargins = 2131231176;
				south = 2131231177;
				spacer = 2131231178;
				special_effects_controller_view_tag = 2131231179;
				spinner = 2131231180;
				spline = 2131231181;
				split_action_bar = 2131231182;
				spread = 2131231183;
				spread_inside = 2131231184;
				spring = 2131231185;
				square = 2131231186;
				src_atop = 2131231187;
				src_in = 2131231188;
				src_over = 2131231189;
				standard = 2131231190;
				start = 2131231191;
				startHorizontal = 2131231192;
				startToEnd = 2131231193;
				startVertical = 2131231194;
				start_time_textview = 2131231195;
				staticLayout = 2131231196;
				staticPostLayout = 2131231197;
				status_bar_latest_event_content = 2131231198;
				stop = 2131231199;
				stretch = 2131231200;
				submenuarrow = 2131231201;
				submit_area = 2131231202;
				suggestion_img = 2131231203;
				suggestion_text = 2131231204;
				supportScrollUp = 2131231205;
				switchWidget = 2131231206;
				SYM = 2131230737;
				tabItemImageView = 2131231207;
				tabItemTextView = 2131231208;
				tabMode = 2131231209;
				tag_accessibility_actions = 2131231210;
				tag_accessibility_clickable_spans = 2131231211;
				tag_accessibility_heading = 2131231212;
				tag_accessibility_pane_title = 2131231213;
				tag_on_apply_window_listener = 2131231214;
				tag_on_receive_content_listener = 2131231215;
				tag_on_receive_content_mime_types = 2131231216;
				tag_screen_reader_focusable = 2131231217;
				tag_state_description = 2131231218;
				tag_transition_group = 2131231219;
				tag_unhandled_key_event_manager = 2131231220;
				tag_unhandled_key_listeners = 2131231221;
				tag_window_insets_animation_callback = 2131231222;
				telerikCut = 2131231223;
				telerikRounded = 2131231224;
				test_checkbox_android_button_tint = 2131231225;
				test_checkbox_app_button_tint = 2131231226;
				test_radiobutton_android_button_tint = 2131231227;
				test_radiobutton_app_button_tint = 2131231228;
				text = 2131231229;
				text1 = 2131231230;
				text2 = 2131231231;
				textEnd = 2131231232;
				textinput_counter = 2131231241;
				textinput_error = 2131231242;
				textinput_helper_text = 2131231243;
				textinput_placeholder = 2131231244;
				textinput_prefix_text = 2131231245;
				textinput_suffix_text = 2131231246;
				textSpacerNoButtons = 2131231233;
				textSpacerNoTitle = 2131231234;
				textStart = 2131231235;
				textTop = 2131231236;
				text_input_end_icon = 2131231237;
				text_input_error_icon = 2131231238;
				text_input_start_icon = 2131231239;
				text_switcher = 2131231240;
				time = 2131231247;
				title = 2131231248;
				titleDividerNoCustom = 2131231249;
				title_template = 2131231250;
				title_textview = 2131231251;
				toggle = 2131231252;
				toolbar = 2131231253;
				tooltip_content_container = 2131231254;
				top = 2131231255;
				topPanel = 2131231256;
				TOP_END = 2131230739;
				TOP_START = 2131230740;
				touch_outside = 2131231257;
				transitionToEnd = 2131231258;
				transitionToStart = 2131231259;
				transition_current_scene = 2131231260;
				transition_layout_save = 2131231261;
				transition_position = 2131231262;
				transition_scene_layoutid_cache = 2131231263;
				transition_transform = 2131231264;
				triangle = 2131231265;
				@unchecked = 2131231266;
				uniform = 2131231267;
				unlabeled = 2131231268;
				up = 2131231269;
				useLogo = 2131231270;
				vertical = 2131231271;
				vertical_only = 2131231272;
				view_offset_helper = 2131231273;
				view_transition = 2131231274;
				view_tree_lifecycle_owner = 2131231275;
				view_tree_on_back_pressed_dispatcher_owner = 2131231276;
				view_tree_saved_state_registry_owner = 2131231277;
				view_tree_view_model_store_owner = 2131231278;
				visible = 2131231279;
				visible_removing_fragment_view_tag = 2131231280;
				Week = 2131230741;
				west = 2131231281;
				withinBounds = 2131231283;
				withText = 2131231282;
				wrap = 2131231284;
				wrap_content = 2131231285;
				wrap_content_constrained = 2131231286;
				x_left = 2131231287;
				x_right = 2131231288;
				Year = 2131230742;
				zero_corner_chip = 2131231289;
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public class Integer {
			
			// aapt resource value: 0x7f090000
			public static int abc_config_activityDefaultDur = 2131296256;
			
			// aapt resource value: 0x7f090001
			public static int abc_config_activityShortDur = 2131296257;
			
			// aapt resource value: 0x7f090002
			public static int app_bar_elevation_anim_duration = 2131296258;
			
			// aapt resource value: 0x7f090003
			public static int bottom_sheet_slide_duration = 2131296259;
			
			// aapt resource value: 0x7f090004
			public static int cancel_button_image_alpha = 2131296260;
			
			// aapt resource value: 0x7f090005
			public static int config_navAnimTime = 2131296261;
			
			// aapt resource value: 0x7f090006
			public static int config_tooltipAnimTime = 2131296262;
			
			// aapt resource value: 0x7f090007
			public static int design_snackbar_text_max_lines = 2131296263;
			
			// aapt resource value: 0x7f090008
			public static int design_tab_indicator_anim_duration_ms = 2131296264;
			
			// aapt resource value: 0x7f090009
			public static int google_play_services_version = 2131296265;
			
			// aapt resource value: 0x7f09000a
			public static int hide_password_duration = 2131296266;
			
			// aapt resource value: 0x7f09000b
			public static int material_motion_duration_long_1 = 2131296267;
			
			// aapt resource value: 0x7f09000c
			public static int material_motion_duration_long_2 = 2131296268;
			
			// aapt resource value: 0x7f09000d
			public static int material_motion_duration_medium_1 = 2131296269;
			
			// aapt resource value: 0x7f09000e
			public static int material_motion_duration_medium_2 = 2131296270;
			
			// aapt resource value: 0x7f09000f
			public static int material_motion_duration_short_1 = 2131296271;
			
			// aapt resource value: 0x7f090010
			public static int material_motion_duration_short_2 = 2131296272;
			
			// aapt resource value: 0x7f090011
			public static int material_motion_path = 2131296273;
			
			// aapt resource value: 0x7f090012
			public static int mtrl_badge_max_character_count = 2131296274;
			
			// aapt resource value: 0x7f090013
			public static int mtrl_btn_anim_delay_ms = 2131296275;
			
			// aapt resource value: 0x7f090014
			public static int mtrl_btn_anim_duration_ms = 2131296276;
			
			// aapt resource value: 0x7f090015
			public static int mtrl_calendar_header_orientation = 2131296277;
			
			// aapt resource value: 0x7f090016
			public static int mtrl_calendar_selection_text_lines = 2131296278;
			
			// aapt resource value: 0x7f090017
			public static int mtrl_calendar_year_selector_span = 2131296279;
			
			// aapt resource value: 0x7f090018
			public static int mtrl_card_anim_delay_ms = 2131296280;
			
			// aapt resource value: 0x7f090019
			public static int mtrl_card_anim_duration_ms = 2131296281;
			
			// aapt resource value: 0x7f09001a
			public static int mtrl_chip_anim_duration = 2131296282;
			
			// aapt resource value: 0x7f09001b
			public static int mtrl_tab_indicator_anim_duration_ms = 2131296283;
			
			// aapt resource value: 0x7f09001c
			public static int show_password_duration = 2131296284;
			
			// aapt resource value: 0x7f09001d
			public static int status_bar_notification_info_maxnum = 2131296285;
			
			static Integer() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Integer() {
			}
		}
		
		public class Interpolator {
			
			// aapt resource value: 0x7f0a0000
			public static int btn_checkbox_checked_mtrl_animation_interpolator_0 = 2131361792;
			
			// aapt resource value: 0x7f0a0001
			public static int btn_checkbox_checked_mtrl_animation_interpolator_1 = 2131361793;
			
			// aapt resource value: 0x7f0a0002
			public static int btn_checkbox_unchecked_mtrl_animation_interpolator_0 = 2131361794;
			
			// aapt resource value: 0x7f0a0003
			public static int btn_checkbox_unchecked_mtrl_animation_interpolator_1 = 2131361795;
			
			// aapt resource value: 0x7f0a0004
			public static int btn_radio_to_off_mtrl_animation_interpolator_0 = 2131361796;
			
			// aapt resource value: 0x7f0a0005
			public static int btn_radio_to_on_mtrl_animation_interpolator_0 = 2131361797;
			
			// aapt resource value: 0x7f0a0006
			public static int fast_out_slow_in = 2131361798;
			
			// aapt resource value: 0x7f0a0007
			public static int mtrl_fast_out_linear_in = 2131361799;
			
			// aapt resource value: 0x7f0a0008
			public static int mtrl_fast_out_slow_in = 2131361800;
			
			// aapt resource value: 0x7f0a0009
			public static int mtrl_linear = 2131361801;
			
			// aapt resource value: 0x7f0a000a
			public static int mtrl_linear_out_slow_in = 2131361802;
			
			static Interpolator() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Interpolator() {
			}
		}
	}
}
#pragma warning restore 1591
