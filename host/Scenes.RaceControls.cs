// The race's controls as the InGame scene holds them: the cards, the weather forecast card's popup, the route
// helper, the main controls popup with its route suggestion popup, the compass, the sails, auto-sail, programs,
// waypoints and stealth popups with the HUD's buttons that open them, and the in-race menu.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>A program's dot on the predicted track (tapped, it selects its program) and a waypoint (its colliders dragged, its model turned by the wind).</summary>
        static void ProgramAndWaypointPrefabs()
        {
            Engine.RegisterPrefab("Prefabs/Map/Prediction/ProgCircle", () =>
            {
                GameObject go = Obj("ProgCircle", "ProgDot", typeof(SpriteRenderer), typeof(SphereCollider), typeof(ProgDot));
                Own(go.GetComponent<ProgDot>(), "m_collider", go.GetComponent<SphereCollider>());
                return go;
            });
            Engine.RegisterPrefab("Prefabs/Waypoints/Waypoint", () =>
            {
                GameObject go = Obj("Waypoint", null);
                WaypointMoverController marker = Child(go, "Marker", null, typeof(WaypointMoverController)).GetComponent<WaypointMoverController>();
                foreach (string field in new[] { "m_collider1", "m_collider2" })
                {
                    GameObject control = Field<SphereCollider>(marker, field).gameObject;
                    control.tag = "WaypointControl";
                    control.transform.SetParent(go.transform, false);
                }
                GameObject model = Field<Transform>(marker, "waypointModelTr").gameObject;
                model.AddComponent<BumpObject>();
                Own(model.AddComponent<WaypointRotation>(), "m_modelTransform", model.transform);
                return go;
            });
        }

        /// <summary>Added once the scene is wired: its references are set here.</summary>
        static void RaceControls(GameObject managers, GameObject ui, GameObject controls, GameObject map)
        {
            MapDisplayGrid grid = map.GetComponent<MapDisplayGrid>();
            Singleton<CardsManager>(Child(managers, "CardsManager", null));
            foreach (OptionStockDisplay stock in controls.GetComponentsInChildren<OptionStockDisplay>(true))
            {
                Set(stock, "m_type", stock.GetComponentInParent<ProgramControlListManager>() != null ? BoatCardType.PR : BoatCardType.WP);
            }
            Own(Singleton<NavigationHelper>(Child(managers, "NavigationHelper", null)), "m_grid", grid);
            WeatherForecastCard(ui);

            // the controls popups' stack: the main controls (live TWA, the route button) and the route suggestion
            ControlsPopupManager manager = controls.GetComponent<ControlsPopupManager>();
            Own(manager, "m_popupsContainer", controls.transform);
            OverlayPopupMainControlsPopup main = Popup<OverlayPopupMainControlsPopup>(controls, "PopupMainControls");
            Set(main, "m_type", OverlayPopupBase.Type.ControlsMain);
            Own(manager, "m_controlsPopup", main);
            Own(main, "m_mapInputs", map.GetComponent<WorldMapInputs>());
            Own(map.GetComponent<WorldMapInputs>(), "mainControlsPopup", main);
            GameObject mainContainer = Inside(main, "m_labelTWA", "m_labelTwaSide", "m_iconTwaTransform", "LegButtons", "RecordButtons");
            OverlayPopupBase route = Popup<OverlayPopupBase>(controls, "PopupRouteSuggestion");
            Set(route, "m_type", OverlayPopupBase.Type.ControlsMain);
            OnClick(Child(mainContainer, "BtnRouteSuggestion", null, typeof(Button)), route.Open);
            RoadSuggestionControlManager helper = Singleton<RoadSuggestionControlManager>(Child(Inside(route), "RouteSuggestion", null));
            Own(helper, "popup", route);
            Own(helper, "m_grid", grid);
            GameObject before = Field<GameObject>(helper, "BeforePurchaseContainer");
            Under(before, Field<Component>(helper, "cardCostText"));
            Under(Child(before, "Stock", null), Field<Component>(helper, "cardPossessedText"), Field<GameObject>(helper, "redCirclePicto").transform);
            OnClick(Child(before, "BtnPurchase", null, typeof(Button)), helper.OnPurchaseButtonClick);
            GameObject after = Field<GameObject>(helper, "AfterPurchaseContainer");
            Under(after, Field<Component>(helper, "sailNameText"), Field<Component>(helper, "sailIcon"), Field<Component>(helper, "sailSpeedValueText"), Field<Component>(helper, "sailSpeedUnitText"),
                Field<Component>(helper, "headAngleText"), Field<Component>(helper, "twaAngleText"), Field<Component>(helper, "twaSideText"), Field<GameObject>(helper, "validateRoadButton").transform);
            GameObject validate = Field<GameObject>(helper, "validateRoadButton");
            validate.AddComponent<Button>();
            OnClick(validate, helper.OnValidateRoadClick);

            Steering(managers, ui, controls, main);

            // the in-race menu, opened from the HUD's menu button
            GameObject menus = Child(ui, "MenuPopups", null);
            PopupsManager<MenuPopupManager>(menus);
            OverlayPopupMenu menu = Popup<OverlayPopupMenu>(menus, "PopupMenu");
            Set(menu, "m_type", OverlayPopupBase.Type.Menu);
            GameObject container = Inside(menu, "profileButton", "m_btnRankings", "m_btnBrandingCode");
            // my cards: the credits shop
            BtnCard cards = Child(container, "BtnCards", null, typeof(Button), typeof(BtnCard)).GetComponent<BtnCard>();
            Set(cards, "popupTag", "CreditsShop");
            Under(Field<GameObject>(cards, "counterRoot"), Field<Text>(cards, "counterText"));    // the count's badge
            Under(cards.gameObject, Field<ButtonScaleOnMouse>(menu, "m_btnMyCards"));
            OnClick(Child(ui, "BtnMenu", null, typeof(Button)), menu.Toggle);
            // the information popups, closed when the boat starts racing
            PopupsManager<InfoPopupManager>(Child(ui, "InfoPopups", null));
        }

        /// <summary>
        /// The steering controls: the compass (heading, TWA lock, best-VMG colours), the sail and auto-sail buttons, and the
        /// sails, auto-sail, programs, waypoints and stealth popups, each opened by its HUD button through the controls' popups.
        /// </summary>
        static void Steering(GameObject managers, GameObject ui, GameObject controls, OverlayPopupMainControlsPopup main)
        {
            SailControlManager sail = managers.GetComponentInChildren<SailControlManager>(true);
            ToggleScaleWithIcon btnSail = Child(ui, "BtnSail", null, typeof(ToggleScaleWithIcon)).GetComponent<ToggleScaleWithIcon>();
            Set(btnSail, "m_autoToggle", false);    // the sails popup sets its phase
            Own(sail, "m_BtnSail", btnSail);
            Own(sail, "m_BtnSailIcon", Field<Image>(btnSail, "m_iconImage"));
            Own(sail, "m_BtnSailLabel", Field<Text>(btnSail, "m_label"));
            ToggleScaleWithIcon btnAutoSail = Child(ui, "BtnAutoSail", null, typeof(ToggleScaleWithIcon)).GetComponent<ToggleScaleWithIcon>();
            Own(sail, "m_BtnAutoSail", btnAutoSail);
            Own(sail, "m_BtnSailAutoLabel", Field<Text>(btnAutoSail, "m_label"));
            // the wrong sail flashes the sail button and asks for the better sail
            Own(Singleton<CoroutineManagerPopupRecommandedSail>(main.gameObject), "m_sailButtonInterfaceImage", Field<Image>(btnSail, "m_iconImage"));
            Compass(ui, btnSail);

            // the sails: each sail's speed in the wind, the best one lit; one the boat lacks is bought
            OverlayPopupSails sails = ControlsPopup<OverlayPopupSails>(ui, controls, "PopupSails", "BtnSail");
            Own(sails, "m_sailButton", btnSail);
            SailsListControlManager list = Singleton<SailsListControlManager>(Child(Inside(sails), "SailsList", null));
            Own(list, "m_controlManager", sail);
            Own(list, "m_popupSails", sails);
            foreach (Constants.SailsId id in new[] { Constants.SailsId.Jib, Constants.SailsId.Spi, Constants.SailsId.Staysail, Constants.SailsId.LightJib, Constants.SailsId.Code0, Constants.SailsId.HeavyGnk, Constants.SailsId.LightGnk })
            {
                ButtonSail button = Child(list.gameObject, "Sail" + id, null, typeof(ButtonSail)).GetComponent<ButtonSail>();
                Set(button, "m_sailId", id);
                Set(button, "m_isClickableIfDisable", true);
                Field<List<ButtonSail>>(list, "m_buttons").Add(button);
                GameObject best = Child(button.gameObject, "Best", null);
                best.SetActive(false);
                Field<List<GameObject>>(list, "m_hoverLighting").Add(best);
            }

            // auto-sail: the card's cost and stock, activated or extended by a card; opened from the sails popup and, while it runs, from the HUD
            // (a secondary popup: it shows over the sails popup)
            GameObject secondary = Child(ui, "SecondaryControlsPopups", null);
            Own(PopupsManager<SecondaryControlsPopupManager>(secondary), "m_popupsContainer", secondary.transform);
            OverlayPopupBase autoSail = ControlsPopup<OverlayPopupBase>(ui, secondary, "PopupAutoSail", "BtnAutoSail", OverlayPopupBase.Type.ControlsSecondary);
            AutoSailControlManager auto = Child(Inside(autoSail), "AutoSail", null, typeof(AutoSailControlManager)).GetComponent<AutoSailControlManager>();
            Own(auto, "popup", autoSail);
            Under(Field<GameObject>(auto, "useAutoSailSimpleRoot"), Field<Text>(auto, "m_AddAutoSailLabel"));
            Under(Field<GameObject>(auto, "alreadyHaveAutoSailRoot"), Field<Text>(auto, "m_labelExtendedTime"));
            Unset(Field<UIAnimFall>(auto, "m_animAutoSailIncrement"), "m_rectTransform");    // its "+1" falls by its own transform
            GameObject buy = Field<GameObject>(auto, "m_purchaseContainer");
            Under(buy, Field<Text>(auto, "cardCostText"), Field<Text>(auto, "cardPossessedText"), Field<GameObject>(auto, "redCirclePicto").transform, Field<ButtonScaleOnMouse>(auto, "purchaseButton"));
            OnTap(Field<ButtonScaleOnMouse>(auto, "purchaseButton").gameObject, auto.OnPurchaseButtonClick);
            OnTap(Child(Field<GameObject>(sails, "m_container"), "BtnAutoSail", null, typeof(ButtonScaleOnMouse)), autoSail.Open);

            // programs: the list's add button buys a program card, a selected program is moved, turned or removed; its dots on the track
            OverlayPopupPrograms programsPopup = ControlsPopup<OverlayPopupPrograms>(ui, controls, "PopupPrograms", "BtnPrograms");
            ProgramControlListManager programsList = controls.GetComponentInChildren<ProgramControlListManager>(true);
            OptionsIn(programsList, programsPopup);
            Own(programsList, "m_popupPrograms", programsPopup);
            OnClick(Child(Field<GameObject>(programsList, "m_purchaseContainer"), "BtnPurchase", null, typeof(Button)), programsList.OnPurchaseProgClick);
            ProgramControlManager programs = managers.GetComponentInChildren<ProgramControlManager>(true);
            GameObject edit = Field<GameObject>(programsList, "m_infoContainer");
            OnClick(Child(edit, "BtnHourMinus", null, typeof(Button)), () => programs.IncrementHour(-1));
            OnClick(Child(edit, "BtnHourPlus", null, typeof(Button)), () => programs.IncrementHour(1));
            OnClick(Child(edit, "BtnHeadingMinus", null, typeof(Button)), () => programs.IncrementHeading(-1, true));
            OnClick(Child(edit, "BtnHeadingPlus", null, typeof(Button)), () => programs.IncrementHeading(1, true));
            OnClick(Child(edit, "BtnTwaLock", null, typeof(Button)), programs.ToggleAutoTwa);
            // the selected program's compass takes its best-VMG colours
            BestVMGProgram vmg = Singleton<BestVMGProgram>(Child(edit, "Compass", null, typeof(Image)));
            Own(vmg, "m_controlManager", programs);
            Own(vmg, "m_compassContour", vmg.GetComponent<Image>());
            Set(vmg, "m_compassCursors", new[] { Child(vmg.gameObject, "Cursor", null, typeof(Image)).GetComponent<Image>() });

            // waypoints: the list's add button buys a waypoint card, the waypoint is dragged on the map; the selected one's ETA, bearing, distance
            OverlayPopupWaypoints waypointsPopup = ControlsPopup<OverlayPopupWaypoints>(ui, controls, "PopupWaypoints", "BtnWaypoints");
            WaypointsControlListManager waypointsList = controls.GetComponentInChildren<WaypointsControlListManager>(true);
            OptionsIn(waypointsList, waypointsPopup);
            WaypointsDisplay display = Field<WaypointsDisplay>(waypointsList, "m_waypointsDisplay");
            Own(waypointsPopup, "m_wpDisplay", display);
            Own(display, "wpPopup", waypointsPopup);
            Under(Field<GameObject>(waypointsList, "m_infoContainer"), Field<WaypointsInfosController>(waypointsList, "m_infosController"));
            OnClick(Child(Field<GameObject>(waypointsList, "m_purchaseContainer"), "BtnPurchase", null, typeof(Button)), waypointsList.OnPurchaseWaypointClick);
            // programs and waypoints exclude each other: each disables the other's button (the scene's wiring gave them
            // another button, as it did for their help button and active toggle, which this screen has not)
            WaypointsControlManager waypoints = managers.GetComponentInChildren<WaypointsControlManager>(true);
            Set(programs, "m_btnWaypoints", ui.transform.Find("BtnWaypoints").GetComponent<ButtonScaleOnMouse>());
            Set(waypoints, "m_btnProg", ui.transform.Find("BtnPrograms").GetComponent<ButtonScaleOnMouse>());
            foreach (Component manager in new Component[] { programs, waypoints })
            {
                Set(manager, "m_btnHelp", null);
                Set(manager, "m_activeToggle", null);
            }

            // stealth: the card's cost, the time left or the wait before the next, a day bought with a card
            OverlayPopupBase stealthPopup = ControlsPopup<OverlayPopupBase>(ui, controls, "PopupStealth", "BtnStealth");
            StealthPopupControlManager stealth = Child(Inside(stealthPopup), "Stealth", null, typeof(StealthPopupControlManager)).GetComponent<StealthPopupControlManager>();
            Own(stealth, "popup", stealthPopup);
            Own(stealth, "stealthControlManager", managers.GetComponentInChildren<StealthControlManager>(true));
            CanvasGroup panel = Field<CanvasGroup>(stealth, "m_buyStealthPanel");
            Under(panel.gameObject, Field<Text>(stealth, "cardCostText"), Field<Text>(stealth, "cardPossessedText"), Field<GameObject>(stealth, "redCirclePicto").transform);
            OnClick(Child(panel.gameObject, "BtnPurchase", null, typeof(Button)), stealth.OnPurchaseButtonClick);
            Under(Field<GameObject>(stealth, "alreadyHaveStealthRoot"), Field<Text>(stealth, "timeOutDesc"), Field<Text>(stealth, "timeOutText"));
            Unset(Field<UIAnimFall>(stealth, "m_animStealthIncrement"), "m_rectTransform");
        }

        /// <summary>The compass at the screen's bottom right: its dial turns the heading (dragged, or a degree a tap on either side of its head), its TWA lock beside it.</summary>
        static void Compass(GameObject ui, ToggleScaleWithIcon btnSail)
        {
            GameObject container = Child(ui, "CompassContainer", null, typeof(CanvasGroup));
            container.transform.position = new Vector3(1720f, 200f, 0f);
            CompassController compass = Singleton<CompassController>(Child(container, "Compass", null, typeof(Image)));
            var dial = new Texture2D(200, 200);
            dial.SetPixels(System.Array.ConvertAll(new Color[200 * 200], c => Color.white));
            dial.Apply();
            compass.GetComponent<Image>().sprite = Sprite.Create(dial, new Rect(0f, 0f, 200f, 200f), new Vector2(0.5f, 0.5f));
            Set(compass, "m_isEnabled", true);
            Unset(compass, "m_canvasGroup");    // the container's, found as it wakes
            Own(compass, "m_changeSailButton", btnSail);
            Transform cursor = Field<Transform>(compass, "m_cursorTransform");
            Own(compass, "m_cursorHeadTransform", Child(cursor.gameObject, "Head", null).transform);
            Field<Transform>(compass, "m_cursorHeadTransform").localPosition = new Vector3(0f, 80f, 0f);
            CompassSides(compass, 80f);
            ToggleScaleWithIcon twaLock = Child(container, "BtnTwaLock", null, typeof(ToggleScaleWithIcon), typeof(ToggleAutoTwa)).GetComponent<ToggleScaleWithIcon>();
            Own(twaLock.GetComponent<ToggleAutoTwa>(), "m_toggle", twaLock);
            Own(compass, "m_toggleAutoTwa", twaLock);
            // the cursor and the dial's contour take the best-VMG colours
            BestVMG vmg = Singleton<BestVMG>(compass.gameObject);
            Set(vmg, "m_compassCursors", new[] { cursor.gameObject.AddComponent<Image>() });
            Own(vmg, "m_compassContour", compass.GetComponent<Image>());
        }

        /// <summary>A compass's (the race's or the tutorial's) minus and plus sides, beside its head at that height on its cursor: they turn with it.</summary>
        static void CompassSides(Component compass, float height)
        {
            Transform cursor = Field<Transform>(compass, "m_cursorTransform");
            Transform minus = Field<Transform>(compass, "m_leftArrowContainerTransform"), plus = Field<Transform>(compass, "m_rightArrowContainerTransform");
            minus.SetParent(cursor, false);
            plus.SetParent(cursor, false);
            minus.localPosition = new Vector3(-40f, height, 0f);
            plus.localPosition = new Vector3(40f, height, 0f);
        }

        /// <summary>A popup of the race's controls and the HUD's button that opens or closes it.</summary>
        static T ControlsPopup<T>(GameObject ui, GameObject controls, string tag, string button, OverlayPopupBase.Type type = OverlayPopupBase.Type.ControlsMain) where T : OverlayPopupBase
        {
            T popup = Popup<T>(controls, tag);
            Set(popup, "m_type", type);
            Field<GameObject>(popup, "m_container").SetActive(false);
            GameObject go = ui.transform.Find(button) != null ? ui.transform.Find(button).gameObject : Child(ui, button, null, typeof(ButtonScaleOnMouse));
            OnTap(go, popup.Toggle);
            return popup;
        }

        /// <summary>A program's or waypoint's list in its popup; a button's third tap removes its entry (select, confirm, remove).</summary>
        static void OptionsIn(Component list, OverlayPopupBase popup)
        {
            list.transform.SetParent(Field<GameObject>(popup, "m_container").transform, false);
            Set(list, "m_plusButton", Child(list.gameObject, "BtnAdd", null, typeof(ToggleScaleWithLabel)).GetComponent<ToggleScaleWithLabel>());
            Set(Field<List<ToggleScaleWithLabel>>(list, "m_eltsButtons")[0], "m_numPhases", 4);
        }

        /// <summary>The weather forecast card's popup beside the forecast times' list, opened by the HUD's weather button.</summary>
        static void WeatherForecastCard(GameObject ui)
        {
            GameObject go = Child(ui, "MeteoSystem", null, typeof(RectTransform));
            MeteoSystemControlManager meteo = go.AddComponent<MeteoSystemControlManager>();
            WindsListController list = ui.GetComponentInChildren<WindsListController>(true);
            Own(meteo, "windsListController", list);
            Own(list, "meteoPurchasePopup", meteo);
            list.gameObject.AddComponent<CanvasGroup>(); // the list dims while the forecast is locked
            GameObject popup = Field<GameObject>(meteo, "meteoSystemPopupContainer");
            Own(meteo, "fadeUI", popup.AddComponent<FadeUI>());
            GameObject content = Field<GameObject>(meteo, "contentContainer");
            Under(popup, content.transform, Field<GameObject>(meteo, "loadingContainer").transform, Field<GameObject>(meteo, "brandingContainer").transform,
                Field<GameObject>(meteo, "m_defaultMainPanelBg").transform, Field<GameObject>(meteo, "m_circleCutMainPanelBgContainer").transform);
            Under(content, Field<Component>(meteo, "cardCostText"));
            Under(Child(content, "Stock", null), Field<Component>(meteo, "cardPossessedText"), Field<GameObject>(meteo, "redCirclePicto").transform);
            OptionStockDisplay stock = Child(content, "StockDisplay", null, typeof(OptionStockDisplay)).GetComponent<OptionStockDisplay>();
            Set(stock, "m_type", BoatCardType.WF);
            OnClick(Child(content, "BtnPurchase", null, typeof(Button)), meteo.PurchaseCardMeteoSystem);
            Under(Field<GameObject>(meteo, "brandingContainer"), Field<Component>(meteo, "brandingLinkBtn"), Field<Component>(meteo, "brandingLogo"));
            Field<GameObject>(meteo, "loadingContainer").AddComponent<AutoRotateTransform>().RotateVector = Vector3.back;    // the spinner while the forecast loads
            OnClick(Child(ui, "BtnWeather", null, typeof(Button)), meteo.Toggle);
        }
    }
}
