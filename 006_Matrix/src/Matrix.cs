/*
 * Runs a save-backed story mission with two branches. Each tick it reloads the ini settings file,
 * reads the current step from it and runs the block for that step, which usually writes the next
 * step and saves. The ini file is the state shared by the constructor, the tick, the phone contact
 * handlers and the menu handlers, so a value one of them saves becomes the step or count the next
 * tick sees. From step 0 one branch runs through steps 1 to 15, with detours to 50 and 51, and the
 * other runs through 100 to 104. Alongside the story, two loops each pay once per in-game day, and
 * a phone-opened menu raises a saved count that decides which chat items are listed and whose
 * hiring starts the second loop.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Media;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using GTA.Native;
using Control = GTA.Control;
using iFruitAddon2;
using NativeUI;

namespace Matrix
{
    /// <summary>
    /// Has no loop of its own: all work happens in the Tick handler and in the phone and menu
    /// callbacks wired in the constructor.
    /// </summary>
    public class Matrix : Script
    {
        /// <summary>
        /// player and ppos are refreshed at the top of every tick, so every distance check in a
        /// step block uses the position at the start of that tick.
        /// </summary>
        private Ped player;
        private Vector3 ppos;
        ScriptSettings config;
        /// <summary>
        /// Current story step, mirrored from key "0x92123" in section "x5125". The tick reloads it
        /// from the file every frame, so saving that key is how code changes the step.
        /// </summary>
        private int storyprogress = 0;
        private int dirtymoney = 0;
        Camera introcam;
        private UISprite cobrasprite;
        private UISprite tristansprite;
        UIContainer background;
        UIText helptext;
        SoundPlayer introsound;
        SoundPlayer missionsound;
        Vehicle helpveh;
        /// <summary>
        /// timera holds Game.GameTime in milliseconds when the current timed step began, and timed
        /// steps compare GameTime against timera plus a delay. In step 103 a value of 0 means the
        /// timer has not started; timerb is that step's per-tick copy of GameTime.
        /// </summary>
        int timera, timerb, timerc;
        /// <summary>
        /// Delay in milliseconds before step 11 spawns the meeting, drawn between 60000 and 120000
        /// when step 10's phone call completes or when a save at step 11 loads.
        /// </summary>
        int randomtime;
        /// <summary>
        /// The one blip the current step targets. Steps 4, 8, 9, 102 and 103 read its Position
        /// every tick, so it must be set while those steps run, and this is why the constructor
        /// recreates it for 8, 9, 102 and 103.
        /// </summary>
        Blip checkpointblip;
        /// <summary>
        /// Ped and vehicle spawned for the meeting steps. Steps 5, 6, 12, 13 and 14 read ped1
        /// directly, so it must be set while they run, and steps 3 and 11 create it only when it is
        /// null.
        /// </summary>
        Ped ped1;
        Vehicle veh1;
        //Web & media vars
        private String webname;
        private string videchatwebname;
        int stock;
        //IPHONE VARS
        private CustomiFruit _iFruit;
        private iFruitContact contactA, contactB, contactC;
        /// <summary>
        /// playermoney is copied from Game.Player.Money every tick, so the phone handlers compare
        /// against the balance from the last tick. sellcase is 0 when no sale is pending, 1 to
        /// schedule a sale for tomorrow and 2 while waiting for that day.
        /// </summary>
        private int playermoney, sellcase;
        int selltimer;
        /// <summary>
        /// Day of the month of the in-game date, refreshed every tick and compared with nextday by
        /// both payout loops.
        /// </summary>
        int currentday;
        /// <summary>
        /// Day of the month on which the pending payout fires. Both sellcase state 1 and webcase
        /// state 1 write it.
        /// </summary>
        int nextday;
        /// <summary>
        /// Same three states as sellcase (0 off, 1 schedule, 2 waiting), but for the random daily
        /// payout that starts after the first hire.
        /// </summary>
        int webcase;
        int webtimer;
        //Insta setup
        private UIMenu instamenu;
        private UIMenu instachatmenu;
        /// <summary>
        /// Each pool holds one menu, and tickrate processes both every frame so the menus draw and
        /// take input.
        /// </summary>
        private MenuPool instamenupool;
        private MenuPool instachatmenupool;
        private UIMenuItem instapost;
        private UIMenuItem instachat;
        private UIMenuItem instastory;
        private UIMenuItem Georgiana;
        private UIMenuItem Michelle;
        private UIMenuItem Laurette;
        private UIMenuItem Judy;
        private UIMenuItem Rose;
        private UIMenuItem Peach;
        private UIMenuItem Jeanette;
        private UIMenuItem Valentina;
        private UIMenuItem Bridgette;
        private UIMenuItem Jessa;
        /// <summary>
        /// Saved count of unlocked chat contacts. It decides how many of the ten inbox items are
        /// listed, taken in a fixed order.
        /// </summary>
        int girlscount;
        public Matrix()
        {
            config = ScriptSettings.Load("scripts\\G&P\\G&P.ini");
            // Each read passes the field's current value as the default, so a missing key leaves
            // the field's initial value: 0 for the ints and null for the strings.
            storyprogress = config.GetValue("x5125", "0x92123", storyprogress);
            dirtymoney = config.GetValue("TT", "59x123", dirtymoney);
            webname = config.GetValue("CT", "WEBNAME", webname);
            stock = config.GetValue("CT", "STOCK", stock);
            videchatwebname = config.GetValue("TT", "WEBNAME", videchatwebname);
            girlscount = config.GetValue("TT", "GIRLS", girlscount);
           
            // The contacts are added once here, and tickrate toggles their Active flags by story
            // step and calls Update on the phone every frame.
            _iFruit = new CustomiFruit();
            contactA = new iFruitContact("Shopify");
            contactA.Answered += ContactAnswered;
            contactA.DialTimeout = 1500;
            // Starts inactive. tickrate switches it on once storyprogress passes 9.
            contactA.Active = false;
            contactA.Icon = ContactIcon.Lifeinvader;
            _iFruit.Contacts.Add(contactA);
            contactB = new iFruitContact("AliExpress");
            contactB.Answered += Aliexpressanswer;
            contactB.DialTimeout = 3000;
            // Stays inactive until tickrate sees a step from 10 to 99.
            contactB.Active = false;
            contactB.Icon = ContactIcon.Pegasus;
            _iFruit.Contacts.Add(contactB);
            contactC = new iFruitContact("Instagram");
            contactC.Answered += Instaanswer;
            contactC.DialTimeout = 100;
            // Active here, but the first tick sets it back to inactive unless the step is above
            // 103.
            contactC.Active = true;
            contactC.Icon = ContactIcon.Facebook;
            _iFruit.Contacts.Add(contactC);
            // Tick runs tickrate once per script frame, and every step advance and payout happens
            // from there.
            Tick += tickrate;
            KeyUp += presskey;
            KeyDown += keydown;

            // Restores selling after a reload. sellcase is 0 in a new script, so a saved shop name
            // with stock sets state 1, and the next tick schedules tomorrow's payout.
            if (stock > 0 && webname != "Empty")
            {
                if (sellcase == 0)
                {
                    sellcase = 1;
                }
            }
            // A positive saved girlscount together with a shop name also sets state 1. The inner
            // check keeps either block from changing the state once it is not 0.
            if (girlscount > 0 && webname != "Empty")
            {
                if (sellcase == 0)
                {
                    sellcase = 1;
                }
            }


            // Loaded once and played when steps 8, 9 and 14 complete.
            missionsound = new System.Media.SoundPlayer(@"scripts\G&P\pass.wav");

            // Steps 4 and 6 depend on a running timer and on a spawned ped and vehicle, and none
            // of these survive a reload. A save left at 4 is rolled back to 3 so the meeting and
            // its props are created again. Saves left at 5 or 6 are also rolled back to 3, because
            // they read the position of the ped spawned in step 3.
            if (storyprogress == 4 || storyprogress == 5)
            {
                
                config.SetValue("x5125", "0x92123", 3);
                config.Save();
            }
            if (storyprogress == 6)
            {
                
                config.SetValue("x5125", "0x92123", 3);
                config.Save();
            }
            // Steps 12 to 14 read the casino ped spawned in step 11, so a save left there is
            // rolled back to 11, which spawns it again.
            if (storyprogress >= 12 && storyprogress <= 14)
            {
                config.SetValue("x5125", "0x92123", 11);
                config.Save();
            }
            // Step 8 measures the player's distance to checkpointblip every tick, and blips are
            // not saved, so a load at step 8 creates that target again.
            if (storyprogress == 8)
            {
                UI.Notify("~y~Entrepreneur - Go to the weazel news and find any very hot product that's selling good !~y~", true);
                checkpointblip = World.CreateBlip(new Vector3(-486.26040000f, -399.89840000f, 34.546650000f));
                checkpointblip.Sprite = (BlipSprite)436;
                checkpointblip.Color = BlipColor.Red;
                checkpointblip.Name = "Weazel News";
            }
            // Step 9 measures its distance against this purchase point, so the blip is rebuilt
            // here.
            if (storyprogress == 9)
            {
                checkpointblip = World.CreateBlip(new Vector3(2749.177f, 3472.351f, 55.6794f));
                checkpointblip.Sprite = (BlipSprite)473;
                checkpointblip.Color = BlipColor.Yellow;
                checkpointblip.Name = "AliExpress";
            }
            // Steps 102 and 103 recreate their blips on load for the same reason.
            if (storyprogress == 102)
            {
                checkpointblip = World.CreateBlip(new Vector3(-114.87240f, -602.40240f, 36.280750f));
                checkpointblip.Sprite = (BlipSprite)374;
                checkpointblip.Color = BlipColor.Blue;
                checkpointblip.Name = "Wix";
                checkpointblip.ShowRoute = true;
            }
            if (storyprogress == 103)
            {
                checkpointblip = World.CreateBlip(new Vector3(276.2152f, 170.8104f, 103.9239f), 100f);
                checkpointblip.Color = (BlipColor)61;
                checkpointblip.Alpha = 100;
            }
            // Step 11 waits randomtime after timera, and both live only in memory, so a load at
            // step 11 draws a new delay counted from now.
            if (storyprogress == 11)
            {
                randomtime = Function.Call<int>(Hash.GET_RANDOM_INT_IN_RANGE, 60000, 120000);
                timera = Game.GameTime;
            }

                // Both pools must exist before instasetup and instachatsetup run, because those
                // methods add their menus to them.
                instamenupool = new MenuPool();
            instachatmenupool = new MenuPool();
            // These two calls create the menu and item objects the next lines use, so they must
            // run before the event wiring and the AddItem calls.
            instasetup();
            instachatsetup();
            instamenu.OnItemSelect += Instaitems;
            instachatmenu.OnItemSelect += InstaChat;


            // Rebuilds the inbox from the saved count: a count of n lists the first n items in
            // their fixed order, so 4 lists the first four. A count of 0 or any value above 10
            // lists none.
            if (girlscount == 1)
            {
                instachatmenu.AddItem(Georgiana);
            }

            if (girlscount == 2)
            {
                instachatmenu.AddItem(Georgiana);
                instachatmenu.AddItem(Michelle);
            }

            if (girlscount == 3)
            {
                instachatmenu.AddItem(Georgiana);
                instachatmenu.AddItem(Michelle);
                instachatmenu.AddItem(Laurette);
            }

            if (girlscount == 4)
            {
                instachatmenu.AddItem(Georgiana);
                instachatmenu.AddItem(Michelle);
                instachatmenu.AddItem(Laurette);
                instachatmenu.AddItem(Judy);
            }

            if (girlscount == 5)
            {
                instachatmenu.AddItem(Georgiana);
                instachatmenu.AddItem(Michelle);
                instachatmenu.AddItem(Laurette);
                instachatmenu.AddItem(Judy);
                instachatmenu.AddItem(Rose);
            }

            if (girlscount == 6)
            {
                instachatmenu.AddItem(Georgiana);
                instachatmenu.AddItem(Michelle);
                instachatmenu.AddItem(Laurette);
                instachatmenu.AddItem(Judy);
                instachatmenu.AddItem(Rose);
                instachatmenu.AddItem(Peach);
            }

            if (girlscount == 7)
            {
                instachatmenu.AddItem(Georgiana);
                instachatmenu.AddItem(Michelle);
                instachatmenu.AddItem(Laurette);
                instachatmenu.AddItem(Judy);
                instachatmenu.AddItem(Rose);
                instachatmenu.AddItem(Peach);
                instachatmenu.AddItem(Jeanette);
            }

            if (girlscount == 8)
            {
                instachatmenu.AddItem(Georgiana);
                instachatmenu.AddItem(Michelle);
                instachatmenu.AddItem(Laurette);
                instachatmenu.AddItem(Judy);
                instachatmenu.AddItem(Rose);
                instachatmenu.AddItem(Peach);
                instachatmenu.AddItem(Jeanette);
                instachatmenu.AddItem(Valentina);
            }

            if (girlscount == 9)
            {
                instachatmenu.AddItem(Georgiana);
                instachatmenu.AddItem(Michelle);
                instachatmenu.AddItem(Laurette);
                instachatmenu.AddItem(Judy);
                instachatmenu.AddItem(Rose);
                instachatmenu.AddItem(Peach);
                instachatmenu.AddItem(Jeanette);
                instachatmenu.AddItem(Valentina);
                instachatmenu.AddItem(Bridgette);
            }

            if (girlscount == 10)
            {
                instachatmenu.AddItem(Georgiana);
                instachatmenu.AddItem(Michelle);
                instachatmenu.AddItem(Laurette);
                instachatmenu.AddItem(Judy);
                instachatmenu.AddItem(Rose);
                instachatmenu.AddItem(Peach);
                instachatmenu.AddItem(Jeanette);
                instachatmenu.AddItem(Valentina);
                instachatmenu.AddItem(Bridgette);
                instachatmenu.AddItem(Jessa);
            }


            // A saved hire count above 0 restarts the daily video chat payout loop after a reload.
            if (config.GetValue("TT", "GIRLSHIRED", 0) > 0)
            {
                webcase = 1;
            }

        }
        /// <summary>
        /// Per-frame driver: it reloads the ini, refreshes the cached player data, services the
        /// phone and menus, runs the block for the current step and then both payout loops. The
        /// step blocks are plain ifs in sequence. Because next() also raises the field, a block
        /// further down can run for the new step in the same tick, while a step saved through a
        /// literal SetValue takes effect only after the next reload.
        /// </summary>
        private void tickrate(object sender, EventArgs e)
        {
            // Reloading every tick picks up whatever the handlers saved. It also means every step
            // change must be followed by Save, because a value set but not saved is lost when the
            // next reload replaces the config object.
            config = ScriptSettings.Load("scripts\\G&P\\G&P.ini");
            currentday = World.CurrentDate.Day;
            storyprogress = config.GetValue("x5125", "0x92123", storyprogress);
            dirtymoney = config.GetValue("TT", "59x123", dirtymoney);
            webname = config.GetValue("CT", "WEBNAME", webname);
            stock = config.GetValue("CT", "STOCK", stock);
            videchatwebname = config.GetValue("TT", "WEBNAME", videchatwebname);
            girlscount = config.GetValue("TT", "GIRLS", girlscount);
            player = Game.Player.Character;
            ppos = player.Position;
            playermoney = Game.Player.Money;
            // Updates the phone contact list every frame; the contact handlers further down react
            // to its calls.
            _iFruit.Update();
            if (instamenupool != null)
            {
                instamenupool.ProcessMenus();
            }
            if (instachatmenupool != null)
            {
                instachatmenupool.ProcessMenus();
            }

            

            // Contact flags follow the step on every tick. contactA is off before step 9, contactA
            // and contactB are on from 10 to 99, and contactC is on only above 103. Step 9 and
            // steps 100 to 103 leave contactA and contactB as they were.
            if (storyprogress < 9)
            {
                contactA.Active = false;
            }
            if (storyprogress > 9 && storyprogress < 100)
            {
                contactA.Active = true;
                contactB.Active = true;
            }          
            if (storyprogress > 103)
            {
                contactC.Active = true;
            }
            else
            {
                contactC.Active = false;
            }
            if (storyprogress == 0)
            {
                // The null check makes this setup run once. The first tick at step 0 creates the
                // panel, sprite, text and intro sound and starts the sound.
                if (cobrasprite == null)
                {
                    background = new UIContainer(new Point(320, 270), new Size(600, 150), Color.FromArgb(100, Color.Gray));
                    cobrasprite = new UISprite("tate", "ct", new Size(130, 100), new Point(330, 300));
                    introsound = new System.Media.SoundPlayer(@"scripts\G&P\intro.wav");
                    introsound.Play();
                    helptext = new UIText("Press E to choose Andrew as your master or R to choose Tristan !",
                    new Point(460, 300), 0.3f);
                    helptext.Outline = true;
                }

                if (tristansprite == null)
                {
                    tristansprite = new UISprite("tate", "tt", new Size(100, 100), new Point(800, 300));
                }
                // Draw calls only show for one frame, so the choice screen is redrawn on every
                // tick while the step stays 0.
                if (cobrasprite != null && tristansprite != null)
                {
                    background.Draw();
                    helptext.Draw();
                    cobrasprite.Draw();
                    tristansprite.Draw();
                }


                // Runs on every tick at step 0, so any vehicle the player last used is deleted
                // until a choice is made.
                if (player.LastVehicle != null)
                {
                    player.LastVehicle.Delete();
                }

                // The camera is created once, and later ticks keep rendering it until a choice
                // clears it.
                if (introcam == null)
                {
                    introcam = World.CreateCamera(new Vector3(-641.29020000f, -328.31460000f, 54.810210000f), new Vector3(0, 0, 0), 50);
                    introcam.PointAt(new Vector3(-715.43600000f, -199.409000000f, 36.625270000f));
                    World.RenderingCamera = introcam;
                }

                // Repeated every tick, which holds the player at a fixed spot and heading while
                // the choice is pending.
                player.Position = new Vector3(137.582100000f, -242.00570000f, 51.534560000f);
                player.Heading = 186.8821f;

                // Called every tick with the camera's x and y and a z value 20 lower than the
                // camera's.
                Function.Call((Hash)0xBB7454BAFF08FE25, -641.29020000f, -328.31460000f, 34.810210000f);
                // E leads to step 1. It spawns the vehicle that step 2 turns the camera to, and
                // replaces the sprite and text with the larger versions that step 2 draws.
                if (Game.IsKeyPressed(Keys.E))
                {
                    helpveh = World.CreateVehicle((VehicleHash)0xC514AAE0, new Vector3(148.5582f, -247.6557f, 51.45724f), 132.4032f);
                    config.SetValue("x5125", "0x92123", 1);
                    config.Save();
                    introcam = null;
                    World.RenderingCamera = null;
                    Function.Call(Hash.CLEAR_FOCUS);
                    introsound.Stop();
                    background = new UIContainer(new Point(320, 270), new Size(600, 150), Color.FromArgb(100, Color.Gray));
                    cobrasprite = new UISprite("tate", "ct", new Size(430, 300), new Point(400, 400));
                    
                    helptext = new UIText("Now I left you a car so you can drive around and make cash !",
                            new Point(460, 300), 0.3f);
                    helptext.Outline = true;
                    UI.Notify("~h~Press H to dismiss this message !~h~");
                }

                // R leads to step 100. It builds the sprite, panel and text that step 101 draws,
                // using the other sprite name.
                if (Game.IsKeyPressed(Keys.R))
                {
                    helpveh = World.CreateVehicle((VehicleHash)0x50732C82, new Vector3(148.5582f, -247.6557f, 51.45724f), 132.4032f);
                    config.SetValue("x5125", "0x92123", 100);
                    config.Save();
                    introcam = null;
                    World.RenderingCamera = null;
                    Function.Call(Hash.CLEAR_FOCUS);
                    introsound.Stop();
                    background = new UIContainer(new Point(320, 270), new Size(600, 150), Color.FromArgb(100, Color.Gray));
                    cobrasprite = new UISprite("tate", "tt", new Size(430, 300), new Point(400, 400));

                    helptext = new UIText("Now I left you a car so you can drive around and get some girls !",
                            new Point(460, 300), 0.3f);
                    helptext.Outline = true;
                    UI.Notify("~h~Press H to dismiss this message !~h~");
                }
            }
            // Runs for one tick: it creates a new camera aimed at the player, saves step 2 and
            // sets timera for step 2's 2000 ms delay.
            if (storyprogress == 1)
            {

                introcam = World.CreateCamera(new Vector3(141.015000f, -251.504000f, 51.414130f), new Vector3(0, 0, 0), 50);
                introcam.PointAt(player);
                World.RenderingCamera = introcam;

                config.SetValue("x5125", "0x92123", 2);
                config.Save();
                timera = Game.GameTime;
            }


            if (storyprogress == 2)
            {

                // After 2000 ms the camera turns to the vehicle from the E choice. introcam and
                // helpveh exist only in memory, so after a reload at step 2 this does nothing.
                if (Game.GameTime > timera + 2000 && introcam != null && helpveh != null)
                {
                    introcam.PointAt(helpveh);                  
                }
                if (cobrasprite != null)
                {
                    cobrasprite.Draw();
                    background.Draw();
                    helptext.Draw();
                }
                // H gives the view back to the gameplay camera and saves step 3.
                if (Game.IsKeyPressed(Keys.H))
                {
                    World.RenderingCamera = null;
                    config.SetValue("x5125", "0x92123", 3);
                    config.Save();

                }

            }
            // Runs for one tick. It places the meeting blip and props, starts the 60000 ms window
            // and saves step 4, so the block does not repeat.
            if (storyprogress == 3)
            {
                UI.Notify("~y~Cobra Tate - I've talked to one of my entrepreneurs and setup a meeting for you... go to the waypoint on the map in 60 seconds !~y~", true);
                checkpointblip = World.CreateBlip(new Vector3(-516.4008f, -254.8175f, 35.62918f));
                checkpointblip.Sprite = (BlipSprite)457;
                checkpointblip.Color = BlipColor.Green;
                checkpointblip.Name = "Entrepreneur meeting";
                checkpointblip.ShowRoute = true;

                // The null checks stop a return through step 50 from spawning duplicates. The step
                // 4 timeout deletes both and clears the fields, so they are spawned again then.
                if (ped1 == null)
                {
                    ped1 = World.CreatePed((PedHash)0xC99F21C4, new Vector3(-516.4008f, -254.8175f, 35.62918f), 230.4426f);
                }
                if (veh1 == null)
                {
                    veh1 = World.CreateVehicle(VehicleHash.Superd, new Vector3(-504.007800f, -259.193900f, 35.543520f), 113.12580f);
                }
                if (ped1 != null)
                {
                    ped1.Task.UseMobilePhone();
                }
                if (veh1 != null)
                {
                    veh1.LockStatus = VehicleLockStatus.CannotBeTriedToEnter;
                }
                timera = Game.GameTime;
                config.SetValue("x5125", "0x92123", 4);
                config.Save();
            }
            if (storyprogress == 4)
            {
                // This shows the countdown text. During the first 10 seconds it shows the first
                // digit of the elapsed milliseconds, so 3500 gives "3". After that it shows the
                // remaining whole seconds, so an elapsed time of 15000
                // gives 45000, which shows as "45".
                if (Game.GameTime - timera < 10000)
                {
                    UI.ShowSubtitle("~g~" + (Game.GameTime - timera).ToString().Substring(0, 1), 1);
                }
                else
                {
                    UI.ShowSubtitle("~g~" + ((60000 - (Game.GameTime - timera)) / 1000).ToString(), 1);
                }

                // Coming within 20 units of the blip saves step 5. The timeout below is still
                // checked in the same tick.
                if (ppos.DistanceTo(checkpointblip.Position) < 20)
                {
                    checkpointblip.ShowRoute = false;
                    config.SetValue("x5125", "0x92123", 5);
                    config.Save();
                }
                // At 60000 ms the props are removed and timera is restarted, so step 50 counts its
                // wait from the moment of failure.
                if (Game.GameTime > timera + 60000)
                {
                    UI.Notify("~r~You failed to reach there in time ! The next quest will be available in 3 minutes...~r~");
                    if (ped1 != null)
                    {
                        ped1.Delete();
                        ped1 = null;
                    }
                    if (veh1 != null)
                    {
                        veh1.Delete();
                        veh1 = null;
                    }
                    timera = Game.GameTime;
                    config.SetValue("x5125", "0x92123", 50);
                    config.Save();
                }
            }
            if (storyprogress == 5)
            {
                // Talking needs the player within 2 units of ped1. IsControlJustPressed is true
                // only on the frame of the press, so one press advances once.
                if (ppos.DistanceTo(ped1.Position) < 2)
                {
                    UI.ShowHelpMessage("Press ~INPUT_CONTEXT~ to talk to the entrepreneur !");
                    if (Game.IsControlJustPressed(2, GTA.Control.Context))
                    {
                        checkpointblip.Remove();
                        ped1.Task.ChatTo(player);
                        // The player stays frozen until step 7 gets Y or step 51 runs, since both
                        // of those unfreeze.
                        player.FreezePosition = true;
                        timera = Game.GameTime;
                        next();
                    }

                }
            }
            // Shows the greeting for 2000 ms from the press in step 5, then clears ped1's tasks,
            // restarts timera and moves to step 7.
            if (storyprogress == 6)
            {
                UI.ShowSubtitle("~y~Hello there !~y~", 1);
                if (Game.GameTime > timera + 2000)
                {
                    ped1.Task.ClearAll();
                    timera = Game.GameTime;
                    next();
                }
            }
            if (storyprogress == 7)
            {
                UI.ShowSubtitle("~y~Would you like to make some cash ?~y~ ~g~PRESS Y OR N~g~", 1);
                // IsKeyPressed is true while the key is held. Y creates the step 8 target and
                // advances with next().
                if (Game.IsKeyPressed(Keys.Y))
                {
                    UI.Notify("~y~Entrepreneur - Go to the weazel news and find any very hot product that's selling good !~y~", true);
                    checkpointblip = World.CreateBlip(new Vector3(-486.26040000f, -399.89840000f, 34.546650000f));
                    checkpointblip.Sprite = (BlipSprite)436;
                    checkpointblip.Color = BlipColor.Red;
                    checkpointblip.Name = "Weazel News";
                    player.FreezePosition = false;

                    next();

                }
                // N saves step 51, which leads to the same step 8 target with a different message.
                if (Game.IsKeyPressed(Keys.N))
                {
                    config.SetValue("x5125", "0x92123", 51);
                    config.Save();
                }
            }
            if (storyprogress == 8)
            {
                // Uses the blip from step 7, step 51 or the constructor. Within 2 units, a press
                // runs the time skip below.
                if (ppos.DistanceTo(checkpointblip.Position) < 2)
                {
                    UI.ShowHelpMessage("Press ~INPUT_CONTEXT~ to get inside and start looking for your ~r~hot product~r~ !");
                    if (Game.IsControlJustPressed(2, GTA.Control.Context))
                    {
                        checkpointblip.ShowRoute = false;
                        if (checkpointblip != null)
                        {
                            checkpointblip.Remove();
                            checkpointblip = null;
                        }                      

                        player.FreezePosition = true;
                        // Wait pauses this script for the length of the fade, so the clock jump
                        // and prop cleanup happen while the screen is black.
                        Game.FadeScreenOut(1000);
                        Script.Wait(1000);
                        // Moves the in-game clock forward 5 hours. When this crosses midnight,
                        // currentday changes, which the payout loops compare against.
                        World.CurrentDate = World.CurrentDate.AddHours(5);
                        if (ped1 != null)
                        {
                            ped1.Delete();
                            ped1 = null;
                        }
                        if (veh1 != null)
                        {
                            veh1.Delete();
                            veh1 = null;
                        }
                        // Replaces the target with the purchase point that step 9 measures
                        // against.
                        checkpointblip = World.CreateBlip(new Vector3(2749.177f, 3472.351f, 55.6794f));
                        checkpointblip.Sprite = (BlipSprite)473;
                        checkpointblip.Color = BlipColor.Yellow;
                        checkpointblip.Name = "AliExpress";
                        Game.FadeScreenIn(1000);
                        missionsound.Play();
                        player.FreezePosition = false;
                        UI.Notify("~g~The hot product found was Stereo Headphones !~g~", true);
                        UI.Notify("~y~Entrepreneur - Now whenever you want, go buy the hot product for a big stock so you got something to dropship !~y~");
                        next();

                    }

                }
            }
           
            if (storyprogress == 9)
            {
                if (ppos.DistanceTo(checkpointblip.Position) < 2)
                {
                    UI.ShowHelpMessage(
"Press ~INPUT_CONTEXT~ to buy the 1000 headphones ! Price : ~g~20$/Product in total = 20000$~g~");
                    if (Game.IsControlJustPressed(2, GTA.Control.Context))
                    {
                        // The 20000 price is taken only when the cached balance covers it.
                        // Otherwise the step stays 9 and another press can retry.
                        if (playermoney >= 20000)
                        {
                            Game.Player.Money -= 20000;
                            checkpointblip.Remove();
                            checkpointblip = null;

                            UI.Notify(
"~y~Your stocks have been put in our deposit, whenever you got a customer just give us a call and we send the product directly to the adress you desire !~y~");
                            UI.Notify(
"~g~Congratulations, you are now able to open your personal website where you will be selling the products, do that by opening shopify from your cellphone !~g~");

                            missionsound.Play();
                            // refillstock saves a stock of 100. The next tick's reload picks it
                            // up, and step 10's phone call then starts selling.
                            refillstock();

                            next();
                        }
                        else
                        {
                            UI.Notify(
                                "~r~You don't have enough money to buy the stocks !~r~");
                        }
                    }
                }

            }
            if (storyprogress == 11)
            {
                // timera and randomtime are set by the contactA call at step 10 or by the
                // constructor on a load at step 11, so the meeting comes 60 to 120 seconds later.
                if (Game.GameTime > timera + randomtime)
                {
                    UI.Notify("~o~Cobra Tate - Hey rookie, how are you ? Come meet me at the casino .~o~", true);
                    if (checkpointblip == null)
                    {
                        checkpointblip = World.CreateBlip(new Vector3(925.0391f, 43.15645f, 80.90124f));
                    }
                    if (ped1 == null)
                    {
                        ped1 = World.CreatePed((PedHash)0xC99F21C4, new Vector3(925.03910f, 43.15645f, 80.90124f), 82.37336f);
                    }
                    if (veh1 == null)
                    {
                        veh1 = World.CreateVehicle((VehicleHash)0x4131F378, new Vector3(912.98830f, 53.13994f, 80.76479f), 327.2708f);

                    }

                    // Sets everything up and advances only when the blip, ped and vehicle all
                    // exist, so a failed spawn is retried on the next tick.
                    if (veh1 != null && ped1 != null && checkpointblip != null)
                    {
                        checkpointblip.Sprite = (BlipSprite)480;
                        checkpointblip.Color = (BlipColor)51;
                        checkpointblip.Name = "Cobra Tate";
                        checkpointblip.ShowRoute = true;
                        veh1.LockStatus = VehicleLockStatus.CannotBeTriedToEnter;
                        veh1.PrimaryColor = VehicleColor.BrushedGold;
                        veh1.SecondaryColor = VehicleColor.BrushedGold;
                        veh1.NumberPlate = "T888";
                        veh1.WindowTint = VehicleWindowTint.Limo;
                        ped1.Task.UseMobilePhone();
                        next();
                    }

                }
            }
            if (storyprogress == 12)
            {
                // Within 2 units of ped1, a press removes the blip, sets timera for step 13's 5000
                // ms wait and advances.
                if (ppos.DistanceTo(ped1.Position) < 2)
                {
                    UI.ShowHelpMessage("~h~~o~Press ~INPUT_CONTEXT~ to talk to your master !~o~~h~");
                    if (Game.IsControlJustPressed(2, GTA.Control.Context))
                    {
                        timera = Game.GameTime;                       
                        checkpointblip.Remove();
                        next();
                    }

                }
            }
            if (storyprogress == 13)
            {
                UI.ShowSubtitle("~o~Cobra Tate - I'm clearly talking to someone right now, wait goddammit !~o~");
                if (Game.GameTime > timera + 5000)
                {
                    // After 5000 ms the phone task is cleared so step 14's dialogue follows.
                    ped1.Task.ClearAll();
                    timera = Game.GameTime;
                    next();
                }
            }
            if (storyprogress == 14)
            {
                UI.ShowSubtitle("~o~Cobra Tate - Hey rookie, do you want to continue breaking the matrix ?~o~ ~g~PRESS Y OR N~g~");
                // Y and N differ only in the message. Both send ped1 driving veh1, unlock the car,
                // drop the ped1 reference and advance to 15, leaving the ped in the world.
                if (Game.IsKeyPressed(Keys.Y))
                {
                    UI.Notify("~o~Cobra Tate - Great, keep working on e-commerce until I find you something better to do, bye till then !~o~");
                    ped1.Task.CruiseWithVehicle(veh1, 10);
                    veh1.LockStatus = VehicleLockStatus.Unlocked;
                    ped1 = null;
                    missionsound.Play();
                    next();
                }
                if (Game.IsKeyPressed(Keys.N))
                {
                    UI.Notify("~o~Cobra Tate - So what the fuck will you do give up and live in the matrix ? Stay up until I find you something better for you. bye till then !~o~");
                    ped1.Task.CruiseWithVehicle(veh1, 10);
                    veh1.LockStatus = VehicleLockStatus.Unlocked;
                    ped1 = null;
                    missionsound.Play();
                    next();
                }

            }

            if (storyprogress == 50)
            {
                // Waits 120000 ms of game time from the failure, then saves step 3, which rebuilds
                // the meeting and restarts the 60000 ms window.
                if (Game.GameTime > timera + 120000)
                {
                    config.SetValue("x5125", "0x92123", 3);
                    config.Save();
                }
            }
            if (storyprogress == 51)
            {
                // Runs for one tick: it creates the step 8 target, unfreezes the player and saves
                // step 8 directly.
                UI.Notify("~y~Entrepreneur - What the fuck are you a pussy !? Get your ass up and break the matrix .~y~", true);
                // This blip is created at the news building, and step 8 measures the distance to
                // whichever blip is stored here.
                checkpointblip = World.CreateBlip(new Vector3(-486.26040000f, -399.89840000f, 34.546650000f));
                checkpointblip.Sprite = (BlipSprite)436;
                checkpointblip.Color = BlipColor.Red;
                checkpointblip.Name = "Weazel News";
                checkpointblip.ShowRoute = true;
                player.FreezePosition = false;
                config.SetValue("x5125", "0x92123", 8);
                config.Save();
            }

            //TRISTAN TATE MISSION
            if (storyprogress == 100)
            {
                // Same one-tick camera setup as step 1, but it saves 101, and step 101 never turns
                // the camera to the vehicle.
                introcam = World.CreateCamera(new Vector3(141.015000f, -251.504000f, 51.414130f), new Vector3(0, 0, 0), 50);
                introcam.PointAt(player);
                World.RenderingCamera = introcam;
                config.SetValue("x5125", "0x92123", 101);
                config.Save();
                timera = Game.GameTime;
            }

            if (storyprogress == 101)
            {

                // This draws the sprite, panel and text set up by the R choice in step 0. All
                // three are created only in that step, so a save loaded straight into step 101
                // draws nothing.
                if (cobrasprite != null)
                {
                    cobrasprite.Draw();
                    background.Draw();
                    helptext.Draw();
                }
                // H creates the target for step 102, gives the view back to the gameplay camera
                // and saves 102.
                if (Game.IsKeyPressed(Keys.H))
                {
                    UI.Notify("~q~Tristan Tate - Now go and create your first videochat website at Wix !~q~");
                    checkpointblip = World.CreateBlip(new Vector3(-114.87240f, -602.40240f, 36.280750f));
                    checkpointblip.Sprite = (BlipSprite)374;
                    checkpointblip.Color = BlipColor.Blue;
                    checkpointblip.Name = "Wix";
                    checkpointblip.ShowRoute = true;
                    World.RenderingCamera = null;
                    config.SetValue("x5125", "0x92123", 102);
                    config.Save();

                }

            }
            if (storyprogress == 102)
            {
                if (ppos.DistanceTo(checkpointblip.Position) < 2)
                {
                    UI.ShowHelpMessage("~y~Press ~INPUT_CONTEXT~ to name the videochat website that you'll create !~y~");
                    if (Game.IsControlJustPressed(2, GTA.Control.Context))
                    {
                        // The player types the site name, with the maximum length given as 99.
                        String name = Game.GetUserInput(99);
                        // Only set here. The Save inside next() at the end of this block writes
                        // it, so the name survives the next tick's reload.
                        config.SetValue("TT", "WEBNAME", name);
                        checkpointblip.Remove();
                        Game.FadeScreenOut(2000);
                        Script.Wait(2000);
                        World.CurrentDate = World.CurrentDate.AddHours(5);
                        Game.FadeScreenIn(1000);
                        SoundPlayer pass1 = new System.Media.SoundPlayer(@"scripts\G&P\pass1.wav");
                        pass1.Play();
                        UI.Notify("~q~Tristan Tate - Congratulations rookie, "+ name +" has been created, you will have to get some girls now !~q~");
                        // 0 marks step 103's timer as not started. A load at step 103 also begins
                        // with timera at 0, so the same rule holds there.
                        timera = 0;
                        // A blip with a 100-unit radius. Step 103 uses the same 100 as its
                        // inside-the-zone distance.
                        checkpointblip = World.CreateBlip(new Vector3(276.2152f, 170.8104f, 103.9239f), 100f);
                                       
                        checkpointblip.Color = (BlipColor)61;
                        checkpointblip.Alpha = 100;
                        next();

                    }

                }
            }
            if (storyprogress == 103)
            {
                if (ppos.DistanceTo(checkpointblip.Position) < 100)
                {
                    // The first tick inside the zone stamps the start time. Later ticks keep it.
                    if (timera == 0)
                    {
                        timera = Game.GameTime;
                    }
                    timerb = Game.GameTime;
                    UI.ShowSubtitle("~g~Cruise around !~g~", 1);
                    checkpointblip.ShowRoute = false;

                    // 180000 ms from the first entry. Leaving the zone does not reset timera, so
                    // time spent outside still counts toward the total.
                    if (timerb > timera + 180000)
                    {
                        UI.Notify("~q~Tristan Tate - Nice job getting girls attention rookie, talk to them on social media and get them to join "+ videchatwebname +" for you soon !~q~", true);
                        SoundPlayer pass1 = new System.Media.SoundPlayer(@"scripts\G&P\pass1.wav");
                        pass1.Play();
                        checkpointblip.Remove();
                        next();
                    }
                }
                else
                {
                    UI.ShowSubtitle("~r~Go to the zone located on the map and cruise for 2 minutes !~r~ ", 1);
                    // Outside the zone the route is switched back on so the player can find the
                    // way back.
                    checkpointblip.ShowRoute = true;
                }
            }

            if (sellcase == 1)
            {
                
                // Schedules the payout for tomorrow's day of the month. On day 31 of a 31-day
                // month, AddDays(1).Day is 1, so comparing day numbers still fires across a month
                // end.
                if (stock > 0)
                {
                    nextday = World.CurrentDate.AddDays(1).Day;
                    

                    sellcase = 2;
                }
                else
                {
                    // With no stock the loop returns to 0 after one message and stays idle until
                    // the contactB call refills and sets 1.
                    UI.Notify("~r~You ain't go no more stock boss, call AliExpress for refill please !~r~");
                    sellcase = 0;
                }
            }
            if (sellcase == 2)
            {
                // Each sale removes 10 units from the saved stock and returns to state 1 to wait
                // for the next day, so a stock of 100 lasts 10 in-game days. Each sale credits the
                // player a fixed 4000, the amount the message names.
                if (currentday == nextday)
                {
                    // money made here
                    Game.Player.Money += 4000;
                    UI.Notify(webname + " made 4000$ yesterday !~g~", true);
                    UI.Notify("~y~Stock - 10, " + (stock - 10) + " left !~y~", true);
                    // The assignment inside the call updates the field as well as the saved value,
                    // so both agree before the next reload.
                    config.SetValue("CT", "STOCK", stock = stock - 10);
                    config.Save();
                    // Going back to 1 schedules the following day on the next tick, so sales
                    // repeat daily while stock remains.
                    sellcase = 1;

                }

            }
            if (webcase == 1)
            {
                // Runs for one tick, then waits in state 2 for the next day of the month.
                nextday = World.CurrentDate.AddDays(1).Day;


                webcase = 2;
            }
            if (webcase == 2)
            {
                if (currentday == nextday)
                {
                   
                    // Each daily payout is drawn between 20000 and 100000 and added to the
                    // player's money.
                    int moneymade = Function.Call<int>(Hash.GET_RANDOM_INT_IN_RANGE, 20000, 100000);
                    Game.Player.Money += moneymade;
                    UI.Notify("~y~Your video chat website stored $" + moneymade + " yesterday !~y~");
                    webcase = 1;

                }

            }
        }

        private void presskey(object sender, KeyEventArgs e)
        {


        }

        private void keydown(object sender, KeyEventArgs e)
        {

        }
        /// <summary>
        /// Handles the three main-menu items. Post adds 3 to the saved count and Story adds 1, and
        /// each then lists the newly unlocked inbox items so the inbox matches the count.
        /// </summary>
        private void Instaitems(UIMenu sender, UIMenuItem item, int index)
        {
            

            if (item == instapost)
            {
                UI.Notify("You posted a photo on instagram .");

                UI.Notify(
                    "~g~+ 3 girls jumped in your dm's.~g~");
                // The compound assignment updates the field before it is saved, so the checks
                // below see the new count.
                config.SetValue("TT", "GIRLS", girlscount+=3);
                config.Save();
                // The three items added end at the new count. Going from 1 to 4 adds the second to
                // fourth items, so the list holds four.
                if (girlscount == 3)
                {
                    instachatmenu.AddItem(Georgiana);
                    instachatmenu.AddItem(Michelle);
                    instachatmenu.AddItem(Laurette);
                }
                if (girlscount == 4)
                {
                    instachatmenu.AddItem(Michelle);
                    instachatmenu.AddItem(Laurette);
                    instachatmenu.AddItem(Judy);
                }
                if (girlscount == 5)
                {
                    instachatmenu.AddItem(Laurette);
                    instachatmenu.AddItem(Judy);
                    instachatmenu.AddItem(Rose);
                }
                if (girlscount == 6)
                {
                    instachatmenu.AddItem(Judy);
                    instachatmenu.AddItem(Rose);
                    instachatmenu.AddItem(Peach);
                }
                if (girlscount == 7)
                {
                    instachatmenu.AddItem(Rose);
                    instachatmenu.AddItem(Peach);
                    instachatmenu.AddItem(Jeanette);
                }

                if (girlscount == 8)
                {
                    instachatmenu.AddItem(Peach);
                    instachatmenu.AddItem(Jeanette);
                    instachatmenu.AddItem(Valentina);
                }

                if (girlscount == 9)
                {
                    instachatmenu.AddItem(Jeanette);
                    instachatmenu.AddItem(Valentina);
                    instachatmenu.AddItem(Bridgette);
                }

                // Counts above 10 add nothing, so the inbox stops growing at ten items.
                if (girlscount == 10)
                {
                    instachatmenu.AddItem(Valentina);
                    instachatmenu.AddItem(Bridgette);
                    instachatmenu.AddItem(Jessa);
                }

                // The menu closes after posting, and reopening it takes another call to contactC.
                instamenu.Visible = false;
                
            }
            if (item == instachat)
            {
                // Swaps the visible menu to the inbox. Both pools are processed every tick, so the
                // inbox takes input at once.
                instamenu.Visible = false;
                instachatmenu.Visible = true;
            }

            if (item == instastory)
            {
                UI.Notify("You posted an instagram story .");
                UI.Notify(
                    "~g~+ 1 girls jumped in your dm's.~g~");
                config.SetValue("TT", "GIRLS", girlscount+=1);
                config.Save();
                // Adds only the item at the new count's position, so going from 3 to 4 adds the
                // fourth item.
                if (girlscount == 1)
                {
                    instachatmenu.AddItem(Georgiana);
                }

                if (girlscount == 2)
                {
                    instachatmenu.AddItem(Michelle);
                }

                if (girlscount == 3)
                {
                    instachatmenu.AddItem(Laurette);
                }

                if (girlscount == 4)
                {
                    instachatmenu.AddItem(Judy);
                }

                if (girlscount == 5)
                {
                    instachatmenu.AddItem(Rose);
                }

                if (girlscount == 6)
                {
                    instachatmenu.AddItem(Peach);
                }

                if (girlscount == 7)
                {
                    instachatmenu.AddItem(Jeanette);
                }

                if (girlscount == 8)
                {
                    instachatmenu.AddItem(Valentina);
                }

                if (girlscount == 9)
                {
                    instachatmenu.AddItem(Bridgette);
                }

                if (girlscount == 10)
                {
                    instachatmenu.AddItem(Jessa);
                }

                instamenu.Visible = false;
            }
        }
        /// <summary>
        /// Each of the ten items runs the same check. A saved "Hired" under section "GIRLS" refuses
        /// a second hire. Otherwise a random roll in the range from 0 to 5 hires the contact when
        /// it is below 3.
        /// </summary>
        private void InstaChat(UIMenu sender, UIMenuItem item, int index)
        {
            if (item == Georgiana)
            {
                if (config.GetValue("GIRLS", "Georgiana", "Unhired") != "Hired")
                {
                    if (Function.Call<int>(Hash.GET_RANDOM_INT_IN_RANGE, 0, 5) < 3)
                    {

                        config.SetValue("GIRLS", "Georgiana", "Hired");
                        // The saved hire total is read from the config and incremented. The
                        // constructor checks it on load to restart the payout loop.
                        config.SetValue("TT", "GIRLSHIRED", config.GetValue("TT", "GIRLSHIRED", 0) + 1);
                        // Starts the payout loop only when it is off. If it is already at 1 or 2,
                        // the current schedule is kept.
                        if (webcase < 1)
                        {
                            webcase = 1;
                        }
                        // Save writes both the hired flag and the total. A failed roll saves
                        // nothing, so the item can be chosen again.
                        config.Save();
                        UI.Notify("~g~She is hired !~g~");
                    }
                    else
                    {
                        UI.Notify("~r~Georgiana didn't fall for it... try again !~r~");
                    }
                }
                else
                {
                    UI.Notify("~g~She is already hired !~g~");
                }
            }
            if (item == Michelle)
            {
                if (config.GetValue("GIRLS", "Michelle", "Unhired") != "Hired")
                {
                    if (Function.Call<int>(Hash.GET_RANDOM_INT_IN_RANGE, 0, 5) < 3)
                    {
                       
                        config.SetValue("GIRLS", "Michelle", "Hired");
                        config.SetValue("TT", "GIRLSHIRED", config.GetValue("TT", "GIRLSHIRED", 0) + 1);
                        if (webcase < 1)
                        {
                            webcase = 1;
                        }
                        UI.Notify("~g~She is hired !~g~");
                        config.Save();
                    }
                    else
                    {
                        UI.Notify("~r~Michelle didn't fall for it... try again !~r~");
                    }
                }
                else
                {
                    UI.Notify("~g~She is already hired !~g~");
                }
            }
            if (item == Laurette)
            {
                if (config.GetValue("GIRLS", "Laurette", "Unhired") != "Hired")
                {
                    if (Function.Call<int>(Hash.GET_RANDOM_INT_IN_RANGE, 0, 5) < 3)
                    {
                       
                        config.SetValue("GIRLS", "Laurette", "Hired");
                        config.SetValue("TT", "GIRLSHIRED", config.GetValue("TT", "GIRLSHIRED", 0) + 1);
                        if (webcase < 1)
                        {
                            webcase = 1;
                        }
                        UI.Notify("~g~She is hired !~g~");
                        config.Save();
                    }
                    else
                    {
                        UI.Notify("~r~Laurette didn't fall for it... try again !~r~");
                    }
                }
                else
                {
                    UI.Notify("~g~She is already hired !~g~");
                }
            }
            if (item == Judy)
            {
                if (config.GetValue("GIRLS", "Judy", "Unhired") != "Hired")
                {
                    if (Function.Call<int>(Hash.GET_RANDOM_INT_IN_RANGE, 0, 5) < 3)
                    {
                       
                        config.SetValue("GIRLS", "Judy", "Hired");
                        config.SetValue("TT", "GIRLSHIRED", config.GetValue("TT", "GIRLSHIRED", 0) + 1);
                        if (webcase < 1)
                        {
                            webcase = 1;
                        }
                        UI.Notify("~g~She is hired !~g~");
                        config.Save();
                    }
                    else
                    {
                        UI.Notify("~r~Judy didn't fall for it... try again !~r~");
                    }
                }
                else
                {
                    UI.Notify("~g~She is already hired !~g~");
                }
            }
            if (item == Rose)
            {
                if (config.GetValue("GIRLS", "Rose", "Unhired") != "Hired")
                {
                    if (Function.Call<int>(Hash.GET_RANDOM_INT_IN_RANGE, 0, 5) < 3)
                    {
                       
                        config.SetValue("GIRLS", "Rose", "Hired");
                        config.SetValue("TT", "GIRLSHIRED", config.GetValue("TT", "GIRLSHIRED", 0) + 1);
                        if (webcase < 1)
                        {
                            webcase = 1;
                        }
                        UI.Notify("~g~She is hired !~g~");
                        config.Save();
                    }
                    else
                    {
                        UI.Notify("~r~Rose didn't fall for it... try again !~r~");
                    }
                }
                else
                {
                    UI.Notify("~g~She is already hired !~g~");
                }
            }
            if (item == Peach)
            {
                if (config.GetValue("GIRLS", "Peach", "Unhired") != "Hired")
                {
                    if (Function.Call<int>(Hash.GET_RANDOM_INT_IN_RANGE, 0, 5) < 3)
                    {
                       
                        config.SetValue("GIRLS", "Peach", "Hired");
                        config.SetValue("TT", "GIRLSHIRED", config.GetValue("TT", "GIRLSHIRED", 0) + 1);
                        if (webcase < 1)
                        {
                            webcase = 1;
                        }
                        UI.Notify("~g~She is hired !~g~");
                        config.Save();
                    }
                    else
                    {
                        UI.Notify("~r~Peach didn't fall for it... try again !~r~");
                    }
                }
                else
                {
                    UI.Notify("~g~She is already hired !~g~");
                }
            }
            if (item == Jeanette)
            {
                if (config.GetValue("GIRLS", "Jeanette", "Unhired") != "Hired")
                {
                    if (Function.Call<int>(Hash.GET_RANDOM_INT_IN_RANGE, 0, 5) < 3)
                    {
                       
                        config.SetValue("GIRLS", "Jeanette", "Hired");
                        config.SetValue("TT", "GIRLSHIRED", config.GetValue("TT", "GIRLSHIRED", 0) + 1);
                        if (webcase < 1)
                        {
                            webcase = 1;
                        }
                        UI.Notify("~g~She is hired !~g~");
                        config.Save();
                    }
                    else
                    {
                        UI.Notify("~r~Jeanette didn't fall for it... try again !~r~");
                    }
                }
                else
                {
                    UI.Notify("~g~She is already hired !~g~");
                }
            }
            if (item == Valentina)
            {
                if (config.GetValue("GIRLS", "Valentina", "Unhired") != "Hired")
                {
                    if (Function.Call<int>(Hash.GET_RANDOM_INT_IN_RANGE, 0, 5) < 3)
                    {
                       
                        config.SetValue("GIRLS", "Valentina", "Hired");
                        config.SetValue("TT", "GIRLSHIRED", config.GetValue("TT", "GIRLSHIRED", 0) + 1);
                        if (webcase < 1)
                        {
                            webcase = 1;
                        }
                        UI.Notify("~g~She is hired !~g~");
                        config.Save();
                    }
                    else
                    {
                        UI.Notify("~r~Valentina didn't fall for it... try again !~r~");
                    }
                }
                else
                {
                    UI.Notify("~g~She is already hired !~g~");
                }
            }
            if (item == Bridgette)
            {
                if (config.GetValue("GIRLS", "Bridgette", "Unhired") != "Hired")
                {
                    if (Function.Call<int>(Hash.GET_RANDOM_INT_IN_RANGE, 0, 5) < 3)
                    {
                       
                        config.SetValue("GIRLS", "Bridgette", "Hired");
                        config.SetValue("TT", "GIRLSHIRED", config.GetValue("TT", "GIRLSHIRED", 0) + 1);
                        if (webcase < 1)
                        {
                            webcase = 1;
                        }
                        UI.Notify("~g~She is hired !~g~");
                        config.Save();
                    }
                    else
                    {
                        UI.Notify("~r~Bridgette didn't fall for it... try again !~r~");
                    }
                }
                else
                {
                    UI.Notify("~g~She is already hired !~g~");
                }
            }
            if (item == Jessa)
            {
                if (config.GetValue("GIRLS", "Jessa", "Unhired") != "Hired")
                {
                    if (Function.Call<int>(Hash.GET_RANDOM_INT_IN_RANGE, 0, 5) < 3)
                    {
                       
                        config.SetValue("GIRLS", "Jessa", "Hired");
                        config.SetValue("TT", "GIRLSHIRED", config.GetValue("TT", "GIRLSHIRED", 0) + 1);
                        if (webcase < 1)
                        {
                            webcase = 1;
                        }
                        UI.Notify("~g~She is hired !~g~");
                        config.Save();
                    }
                    else
                    {
                        UI.Notify("~r~Jessa didn't fall for it... try again !~r~");
                    }
                }
                else
                {
                    UI.Notify("~g~She is already hired !~g~");
                }
            }
        }

        /// <summary>
        /// Creates the main menu and its three items and registers the menu with its pool.
        /// instamenupool must already exist.
        /// </summary>
        private void instasetup()
        {
            // Instagram menu
            instamenu = new UIMenu("Instagram", "A Meta social media app.");
            instamenupool.Add(instamenu);
            instapost = new UIMenuItem("Post");
            instachat = new UIMenuItem("Chat");
            instastory = new UIMenuItem("Story");
            instamenu.AddItem(instapost);
            instamenu.AddItem(instachat);
            instamenu.AddItem(instastory);
           
        }

        /// <summary>
        /// Creates all ten inbox items with their right-hand labels but adds none of them. The
        /// constructor and Instaitems add them according to girlscount.
        /// </summary>
        private void instachatsetup()
        {
            //Instagram chat menu
            instachatmenu = new UIMenu("Inbox", "");
            instachatmenupool.Add(instachatmenu);

            Georgiana = new UIMenuItem("Georgiana");
            Georgiana.SetRightLabel("Heyy");
            Michelle = new UIMenuItem("Michelle");
            Michelle.SetRightLabel("Hiii <3");
            Laurette = new UIMenuItem("Laurette");
            Laurette.SetRightLabel("You here?");
            Judy = new UIMenuItem("Judy");
            Judy.SetRightLabel("Yo bae");
            Rose = new UIMenuItem("Rose");
            Rose.SetRightLabel("Hey, I'm Rose...");
            Peach = new UIMenuItem("Peach");
            Peach.SetRightLabel("You drivin a bmw?");
            Jeanette = new UIMenuItem("Jeanette");
            Jeanette.SetRightLabel("Hey there..");
            Valentina = new UIMenuItem("Valentina");
            Valentina.SetRightLabel("Heyyy");
            Bridgette = new UIMenuItem("Bridgette");
            Bridgette.SetRightLabel("I'm Bridgy");
            Jessa = new UIMenuItem("Jessa");
            Jessa.SetRightLabel("Hey!");



        }



        /// <summary>
        /// Raises the field and saves the new value in one step. Because the field changes at once,
        /// blocks further down tickrate can act on the new step in the same tick.
        /// </summary>
        private void next()
        {
            config.SetValue("x5125", "0x92123", storyprogress += 1);
            config.Save();      
        }
        /// <summary>
        /// Always saves 100, whatever the current stock. The field itself catches up at the next
        /// tick's reload.
        /// </summary>
        private void refillstock()
        {
           
            config.SetValue("CT", "STOCK", 100);
            config.Save();
        }

        /*IPHONE*/
        void ContactAnswered(iFruitContact contact)
        {
            // Checked before the step 10 branch, so the next() there, which makes storyprogress
            // 11, does not also trigger this rename in the same call. contactA is active only from
            // step 10 to 99, so this runs for steps 11 to 99.
            if (storyprogress > 10 && storyprogress < 100)
            {
                // This local shadows the field. The field takes the new name from the file on the
                // next tick.
                string webname = Game.GetUserInput("Rename shop name", 20);
                config.SetValue("CT", "WEBNAME", webname);
                config.Save();
                contact.EndCall();
            }
            if (storyprogress == 10)
            {
                // Starts step 11's wait, and the shop name plus sellcase 1 start the daily sales.
                randomtime = Function.Call<int>(Hash.GET_RANDOM_INT_IN_RANGE, 60000, 120000);
                timera = Game.GameTime;
                string webname = Game.GetUserInput("Your shop name", 20);
                config.SetValue("CT", "WEBNAME", webname);
                config.Save();
                if (sellcase == 0)
                {
                    sellcase = 1;
                }
                contact.EndCall();
                next();
            }
        }
        private void Aliexpressanswer(iFruitContact contact)
        {
            // Refills only when stock is exactly 0. The price check uses playermoney as cached on
            // the last tick.
            if (stock == 0)
            {
               
                if (playermoney >= 20000)
                {
                    Game.Player.Money -= 20000;
                    refillstock();
                    
                    // Sets 1 directly. The next tick reloads the stock before it reaches the
                    // sellcase checks, so state 1 sees the new 100 and schedules a payout.
                    sellcase = 1;
                    contact.EndCall();
                }
                else
                {
                    UI.Notify("~r~You need 20k to refill the stocks !~r~");
                    contact.EndCall();
                }
            }
            else
            {
                UI.Notify("~g~You already have more stock to sell !~g~", true);
                contact.EndCall();
            }

        }
        private void Instaanswer(iFruitContact contact)
        {
            // Opens the main menu. tickrate's pool processing draws it and sends its item
            // selections to Instaitems.
            instamenu.Visible = true;
            contact.EndCall();
        }
    }
}
