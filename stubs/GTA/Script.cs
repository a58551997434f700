// Stand-in for the game host's script API (GTA, GTA.Math, GTA.Native): only the members the script calls.
// The host (examples/GameScriptHost) raises Tick and the key events and sets the pressed keys.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using GTA.Math;

namespace GTA
{
    public abstract class Script
    {
        public event EventHandler Tick;
        public event KeyEventHandler KeyUp;
        public event KeyEventHandler KeyDown;

        /// <summary>
        /// Blocks the calling thread for the whole time, whereas in the game Wait yields the script
        /// so the game and other scripts keep running meanwhile.
        /// </summary>
        public static void Wait(int ms) => Thread.Sleep(ms);

        public void RaiseTick() => Tick?.Invoke(this, EventArgs.Empty);

        public void RaiseKey(Keys key, bool down)
        {
            if (down) Game.PressedKeys.Add(key); else Game.PressedKeys.Remove(key);
            (down ? KeyDown : KeyUp)?.Invoke(this, new KeyEventArgs(key));
        }
    }

    /// <summary>An ini file: [section] then key=value lines.</summary>
    public class ScriptSettings
    {
        private readonly string path;
        private readonly Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        private ScriptSettings(string path) { this.path = path; }

        public static ScriptSettings Load(string path)
        {
            var settings = new ScriptSettings(path);
            if (!File.Exists(path)) return settings;
            var section = "";
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (line.Contains("=")) settings.Section(section)[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
            return settings;
        }

        private Dictionary<string, string> Section(string name)
        {
            if (!sections.TryGetValue(name, out var values)) sections[name] = values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            return values;
        }

        public T GetValue<T>(string section, string name, T defaultValue)
        {
            if (!sections.TryGetValue(section, out var values) || !values.TryGetValue(name, out var text)) return defaultValue;
            try { return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
            catch (FormatException) { return defaultValue; }
        }

        public void SetValue<T>(string section, string name, T value) => Section(section)[name] = Convert.ToString(value, CultureInfo.InvariantCulture);

        public bool Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllLines(path, sections.SelectMany(s => new[] { "[" + s.Key + "]" }.Concat(s.Value.Select(v => v.Key + "=" + v.Value))));
            return true;
        }
    }

    public enum Control { Context = 51 }
    public enum BlipSprite { Standard = 1 }
    public enum BlipColor { White, Red, Green, Blue, Yellow = 5 }
    public enum VehicleHash : uint { Superd = 0x42F2ED16 }
    public enum PedHash : uint { }
    public enum VehicleLockStatus { Unlocked = 1, CannotBeTriedToEnter = 10 }
    public enum VehicleColor { BrushedGold = 121 }
    public enum VehicleWindowTint { Limo = 5 }

    public class Player
    {
        public int Money { get; set; }
        public Ped Character { get; } = new Ped();
    }

    public static class Game
    {
        private static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        public static readonly HashSet<Keys> PressedKeys = new HashSet<Keys>();
        /// <summary>What the player types at the next on-screen keyboard.</summary>
        public static string NextUserInput = "";

        public static int GameTime => (int)clock.ElapsedMilliseconds;
        public static Player Player { get; } = new Player();
        public static bool IsKeyPressed(Keys key) => PressedKeys.Contains(key);
        /// <summary>
        /// True on every call while E is held, not only on the frame the control was first pressed
        /// as in the game; the index argument is ignored.
        /// </summary>
        public static bool IsControlJustPressed(int index, Control control) => control == Control.Context && PressedKeys.Contains(Keys.E);
        public static string GetUserInput(int maxLength) => GetUserInput("", maxLength);
        /// <summary>
        /// No keyboard appears and defaultText is ignored: the answer is NextUserInput cut to
        /// maxLength, where the game shows its on-screen keyboard and waits for the player.
        /// </summary>
        public static string GetUserInput(string defaultText, int maxLength) => NextUserInput.Length > maxLength ? NextUserInput.Substring(0, maxLength) : NextUserInput;
        /// <summary>
        /// No fade happens and time is ignored, whereas the game darkens the screen over time
        /// milliseconds.
        /// </summary>
        public static void FadeScreenOut(int time) => Script.Wait(0);
        public static void FadeScreenIn(int time) => Script.Wait(0);
    }

    public static class UI
    {
        public static void Notify(string message, bool blinking = false) => Console.WriteLine("[notify] " + message);
        public static void ShowSubtitle(string message, int duration = 2500) => Console.WriteLine("[subtitle] " + message);
        public static void ShowHelpMessage(string message) => Console.WriteLine("[help] " + message);
    }

    public class Entity
    {
        public Vector3 Position { get; set; }
        public float Heading { get; set; }
        public bool FreezePosition { get; set; }
        public bool Exists { get; private set; } = true;
        public void Delete() => Exists = false;
    }

    public class Ped : Entity
    {
        public Tasks Task { get; } = new Tasks();
        public Vehicle LastVehicle { get; set; }
    }

    public class Tasks
    {
        public string Current { get; private set; }
        public void ChatTo(Ped ped) => Current = "ChatTo";
        public void UseMobilePhone() => Current = "UseMobilePhone";
        public void ClearAll() => Current = null;
        public void CruiseWithVehicle(Vehicle vehicle, float speed) => Current = "CruiseWithVehicle";
    }

    public class Vehicle : Entity
    {
        public VehicleLockStatus LockStatus { get; set; }
        public string NumberPlate { get; set; }
        public VehicleColor PrimaryColor { get; set; }
        public VehicleColor SecondaryColor { get; set; }
        public VehicleWindowTint WindowTint { get; set; }
    }

    public class Blip
    {
        public Vector3 Position { get; set; }
        public BlipSprite Sprite { get; set; }
        public BlipColor Color { get; set; }
        public string Name { get; set; }
        public int Alpha { get; set; } = 255;
        public bool ShowRoute { get; set; }
        public bool Exists { get; private set; } = true;
        public void Remove() => Exists = false;
    }

    public class Camera
    {
        public Vector3 Position { get; set; }
        public Vector3 Target { get; private set; }
        public void PointAt(Vector3 target) => Target = target;
        public void PointAt(Entity target) => Target = target.Position;
    }

    public static class World
    {
        public static DateTime CurrentDate { get; set; } = DateTime.Now;
        public static Camera RenderingCamera { get; set; }
        public static Blip CreateBlip(Vector3 position, float radius = 0f) => new Blip { Position = position };
        public static Vehicle CreateVehicle(VehicleHash model, Vector3 position, float heading = 0f) => new Vehicle { Position = position, Heading = heading };
        public static Ped CreatePed(PedHash model, Vector3 position, float heading = 0f) => new Ped { Position = position, Heading = heading };
        /// <summary>
        /// Rotation and fov are dropped and only the position is kept, whereas the game's camera
        /// takes all three.
        /// </summary>
        public static Camera CreateCamera(Vector3 position, Vector3 rotation, float fov) => new Camera { Position = position };
    }

    public class UIContainer
    {
        public UIContainer(System.Drawing.Point position, System.Drawing.Size size, System.Drawing.Color color) { }
        public void Draw() { }
    }

    public class UIText
    {
        public string Caption { get; }
        public bool Outline { get; set; }
        public UIText(string caption, System.Drawing.Point position, float scale) { Caption = caption; }
        public void Draw() => Console.WriteLine("[text] " + Caption);
    }

    public class UISprite
    {
        public UISprite(string textureDict, string textureName, System.Drawing.Size size, System.Drawing.Point position) { }
        public void Draw() { }
    }
}

namespace GTA.Math
{
    public struct Vector3
    {
        public float X, Y, Z;
        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
        public float DistanceTo(Vector3 other) => (float)System.Math.Sqrt((X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y) + (Z - other.Z) * (Z - other.Z));
    }
}

namespace GTA.Native
{
    public enum Hash : ulong { CLEAR_FOCUS = 0x31B73D1EA9F01DA2, GET_RANDOM_INT_IN_RANGE = 0xD53343AA4FB7DD28 }

    public static class Function
    {
        private static readonly Random random = new Random();

        /// <summary>
        /// Does nothing for any hash, so a call such as CLEAR_FOCUS has no effect here, unlike the
        /// game, which runs the native.
        /// </summary>
        public static void Call(Hash hash, params object[] arguments) { }

        public static T Call<T>(Hash hash, params object[] arguments)
        {
            if (hash == Hash.GET_RANDOM_INT_IN_RANGE) return (T)(object)random.Next((int)arguments[0], (int)arguments[1]);
            return default(T);
        }
    }
}
