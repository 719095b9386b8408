/*
 * Holds one profile's 64-byte lighting block and turns UI choices into edits of it. Byte 1 is the
 * effect code, byte 2 is read by GetBrightness and byte 3 by GetFrequency. Bytes 16–18 and 20–22
 * hold the primary and second RGB colors, and bytes 48–62 hold a 120-bit per-key selection map.
 * The UI picks an effect by its index in the Effects table, whose lambdas call the SetEffect
 * methods, and GetEffect maps the stored code back to that same index. Color choices are also
 * saved per effect index in a LiteDB file, and every device update goes through
 * WriteLightingPacket.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using Galbetor.Service;
using Galbetor.Utility;
using Galbetor.UI.KeyAction.Keyboard;
using Galbetor.UI.KeyAction;
using Galbetor.UI.KeyLayout;
using LiteDB;
using ReactiveUI;
using Splat;
using NLog;

namespace Galbetor.Module.KG829U.Protocol
{
    public class Lighting
    {
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The 64 bytes read in the constructor; every setter edits it in place and
        /// GetLigthingPacket encodes all of it, so offsets used here must stay below 64.
        /// </summary>
        public byte[] LightParam;
        /// <summary>
        /// Keys whose DeviceOffset is a bit index into the selection map at bytes 48–62; read only
        /// by the per-key lighting methods.
        /// </summary>
        public ISet<KeyPosition> KeyMatrix;
        /// <summary>
        /// Its DevicePath is the Splat contract used to look up the MessageBus in
        /// WriteLightingPacket.
        /// </summary>
        private readonly PrimitiveDevice Device;
        /// <summary>
        /// Last packet actually sent; it starts null, so the first WriteLightingPacket always
        /// sends.
        /// </summary>
        protected string buffered_lighting_packet;

        /// <summary>
        /// Entry order defines the effect index used by SetLightingEffect, GetEffect, EffectOptions
        /// and the color history records: surfing 0, drifting 1, breathing_rainbow 2, breathing 3,
        /// static 4, customize 5, fading_trace 6, laser 7, off 8. Reordering entries changes what
        /// stored history records refer to. Name is the key for GetEffectByName, and only the
        /// breathing lambda passes the second color on.
        /// </summary>
        private static List<(string Name,string DisplayName, Action<Lighting, Color, Color> LightingAction)> Effects { get; } = new List<(string Name, string DisplayName, Action<Lighting, Color, Color> LightingAction)>
        {
            ("surfing",Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.Surfing"), (Lighting l, Color c, Color c_alt) => { l.SetEffectSurfing(c); }),
            ("drifting",Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.Drifting"), (Lighting l, Color c, Color c_alt) => { l.SetEffectDrifting(c); }),
            ("breathing_rainbow",Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.BreathingRainbow"),(Lighting l, Color c, Color c_alt) => { l.SetEffectBreathingRainbow(c); }),
            ("breathing",Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.Breathing"), (Lighting l, Color c, Color c_alt) => { l.SetEffectBreathing(c, c_alt); }),
            ("static",Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.Static"),(Lighting l, Color c, Color c_alt) => { l.SetEffectStatic(c); }),
            ("customize",Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.Customize"), (Lighting l, Color c, Color c_alt) => { l.SetEffectCustomize(c); }),
            ("fading_trace",Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.FadingTrace"),(Lighting l, Color c, Color c_alt) => { l.SetEffectFadingTrace(c); }),
            ("laser",Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.Laser"),(Lighting l, Color c, Color c_alt) => { l.SetEffectLaser(c); }),
            ("off",Legion.Haller.Internationalization.FindString("Legion.Mouse.Lighting.Off"),(Lighting l, Color c, Color c_alt) => { l.SetEffectOff(); })
        };

        /// <summary>
        /// Built once when the type initializes, so the display names are fetched from
        /// Internationalization at that moment and later language changes are not reflected.
        /// </summary>
        public static List<string> EffectOptions { get; } = CreateEffectOptions();

        /// <summary>
        /// Copies DisplayName from each Effects entry in order, so option i shown in the UI is
        /// effect index i.
        /// </summary>
        private static List<string> CreateEffectOptions()
        {
            List<string> tmp = new List<string> { };
            foreach (var e in Effects)
            {
                string tmp_str = e.DisplayName;
                tmp.Add(tmp_str);
            }
            return tmp;
        }

        public void SetEffectOff()
        {
            // Only the effect code changes; colors and all other bytes keep their previous values.
            LightParam[1] = 0x00; //Off
        }

        public void SetEffectStatic(Color c)
        {
            // The primary color goes to bytes 16–18 and the effect code at byte 1 is written after
            // it; no packet is sent from here.
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[1] = 0x01; //Static
        }

        /// <summary>
        /// Fills all seven color slots with SetColorfull and then writes code 2, the same code
        /// SetEffectCustomize writes, so GetEffect reports it as customize. This method has no
        /// entry in the Effects table.
        /// </summary>
        public void SetEffectSpiral()
        {
            SetColorfull();
            LightParam[1] = 0x02; //Spiral
        }
        public void SetEffectLaser(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[1] = 0x08;//Laser
        }

        public void SetEffectSurfing(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[1] = 0x05; //Surfing
        }

        public void SetEffectDrifting(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[1] = 0x06; //Drafting
        }

        public void SetEffectFadingTrace(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[1] = 0x07; //FadeingTrace
        }

        public void SetEffectCustomize(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            // Code 2 is what GetEffect maps back to customize and what IsLayoutEnable checks for.
            LightParam[1] = 0x02; //Customize
        }

        /// <summary>
        /// One of two effect setters that writes both color slots: c goes to bytes 16–18 and c_alt
        /// to 20–22.
        /// </summary>
        public void SetEffectBreathing(Color c, Color c_alt)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;

            LightParam[20] = c_alt.R;
            LightParam[21] = c_alt.G;
            LightParam[22] = c_alt.B;

            LightParam[1] = 0x03; //Breathing
        }

        /// <summary>
        /// Writes a fixed primary color without changing the effect code or sending anything;
        /// SetDefaultAuxColor below does the same for bytes 20–22.
        /// </summary>
        protected void SetDefaultPrimaryColor()
        {
            LightParam[16] = 37;
            LightParam[17] = 126;
            LightParam[18] = 239;
        }

        protected void SetDefaultAuxColor()
        {
            LightParam[20] = 255;
            LightParam[21] = 255;
            LightParam[22] = 255;
        }

        /// <summary>
        /// Writes seven RGB slots spaced four bytes apart from byte 16 (16, 20, 24 … 40); the
        /// fourth byte of each slot is left untouched.
        /// </summary>
        protected void SetColorfull()
        {

            LightParam[16] = 255; LightParam[17] = 0; LightParam[18] = 0;
            LightParam[20] = 255; LightParam[21] = 255; LightParam[22] = 255;
            LightParam[24] = 0; LightParam[25] = 255; LightParam[26] = 0;
            LightParam[28] = 0; LightParam[29] = 0; LightParam[30] = 255;
            LightParam[32] = 255; LightParam[33] = 0; LightParam[34] = 255;
            LightParam[36] = 255; LightParam[37] = 255; LightParam[38] = 0;
            LightParam[40] = 0; LightParam[41] = 255; LightParam[42] = 255;
        }

        public void SetEffectBreathingRainbow(Color c)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;
            LightParam[1] = 0x04; //BreathingRainbow
        }

        /// <summary>
        /// Codes 9 and 0x0A have no case in GetEffect, so after this or
        /// SetEffectStartlightDualColors GetEffect returns -1 and every Is…Enable check returns
        /// false.
        /// </summary>
        public void SetEffectStarlight()
        {
            SetColorfull();
            LightParam[1] = 0x09; //Starlight
        }

        public void SetEffectStartlightDualColors(Color c, Color c_alt)
        {
            LightParam[16] = c.R;
            LightParam[17] = c.G;
            LightParam[18] = c.B;

            LightParam[20] = c_alt.R;
            LightParam[21] = c_alt.G;
            LightParam[22] = c_alt.B;
            LightParam[1] = 0x0A; //StartlightDualColor
        }

        /// <summary>
        /// True only while byte 1 holds code 2, the customize effect.
        /// </summary>
        internal bool IsLayoutEnable()
        {
            if (GetEffect() == GetEffectByName("customize"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// value is an Effects index such as an EffectOptions selection; outside 0–8 the List
        /// indexer throws before anything is saved or sent. The lambda edits LightParam first, then
        /// both colors are stored under that index even for effects that ignore c_alt, and finally
        /// the block is sent. Example: value 3 writes both color slots and code 0x03.
        /// </summary>
        internal void SetLightingEffect(int value, Color c, Color c_alt)
        {
            Logger.Trace("lighting {0}", value);
            Effects[value].LightingAction.Invoke(this, c, c_alt);
            SaveHistoryColor(value, c, c_alt);
            WriteLightingPacket(GetLigthingPacket());
        }

        /// <summary>
        /// Changes only the second color slot; effect only selects the history record to update and
        /// is not checked against byte 1.
        /// </summary>
        internal void SetAuxColor(int effect, Color value)
        {
            LightParam[20] = value.R;
            LightParam[21] = value.G;
            LightParam[22] = value.B;

            SaveHistoryAuxColor(effect, value);
            WriteLightingPacket(GetLigthingPacket());

        }

        /// <summary>
        /// Changes only bytes 16–18; effect only selects the history record and is not compared
        /// with the current effect code.
        /// </summary>
        internal void SetPrimaryColor(int effect, Color value)
        {
            LightParam[16] = value.R;
            LightParam[17] = value.G;
            LightParam[18] = value.B;

            SaveHistoryPrimaryColor(effect, value);
            WriteLightingPacket(GetLigthingPacket());
        }

        /// <summary>
        /// Per-instance path to the LiteDB file holding ColorHistory records; each read or save
        /// opens and disposes its own connection to it.
        /// </summary>
        protected string ColorHistoryDbPath = CommonPath.GetFilePath("legion_user_KG829U_color.db");

        /// <summary>
        /// Consumes exactly the next 64 bytes of the shared reader, leaving it positioned for
        /// whatever the caller reads next.
        /// </summary>
        public Lighting(BinaryReader reader, ISet<KeyPosition> Matrix, PrimitiveDevice device)
        {
            LightParam = reader.ReadBytes(64);
            Device = device;
            KeyMatrix = Matrix;
        }

        /// <summary>
        /// Returns the Effects index for a name, or -1 when none matches, because FirstOrDefault
        /// then yields an empty tuple that IndexOf cannot find.
        /// </summary>
        protected int GetEffectByName(string name)
        {
            var e = Effects.Where(o => o.Name == name).FirstOrDefault();
            return Effects.IndexOf(e);
        }

        public int GetEffect()
        {
            // Maps the device code to the Effects index; for example byte 1 = 5 gives "surfing",
            // index 0. Codes 9, 0x0A and anything above 8 give -1.
            switch (LightParam[1])
            {
                case 0:
                    return GetEffectByName("off");
                case 2:
                    return GetEffectByName("customize");
                case 1:
                    return GetEffectByName("static");
                case 3:
                    return GetEffectByName("breathing");
                case 4:
                    return GetEffectByName("breathing_rainbow");
                case 5:
                    return GetEffectByName("surfing");
                case 6:
                    return GetEffectByName("drifting");
                case 7:
                    return GetEffectByName("fading_trace");
                case 8:
                    return GetEffectByName("laser");
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Reads the current effect from byte 1 and allows a primary color only for static,
        /// fading_trace, customize and breathing.
        /// </summary>
        public bool IsColorEnable()
        {
            if (GetEffect() == GetEffectByName("static"))
            {
                return true;
            }
            else if (GetEffect() == GetEffectByName("fading_trace"))
            {
                return true;
            }
            else if (GetEffect() == GetEffectByName("customize"))
            {
                return true;
            }
            else if (GetEffect() == GetEffectByName("breathing"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false for every effect.
        /// </summary>
        public bool IsColorAltEnable()
        {
            return false;
        }

        /// <summary>
        /// True for laser, drifting, fading_trace, breathing, breathing_rainbow and surfing;
        /// static, customize, off and unknown codes give false.
        /// </summary>
        public bool IsFrequencyEnable()
        {
            if (GetEffect() == GetEffectByName("laser"))
            {
                return true;
            }
            else if (GetEffect() == GetEffectByName("drifting"))
            {
                return true;
            }
            else if (GetEffect() == GetEffectByName("fading_trace"))
            {
                return true;
            }
            else if (GetEffect() == GetEffectByName("breathing"))
            {
                return true;
            }
            else if (GetEffect() == GetEffectByName("breathing_rainbow"))
            {
                return true;
            }
            else if (GetEffect() == GetEffectByName("surfing"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// With init false a saved record for this effect index wins; without one, the current
        /// bytes 16–18 are used, with the fixed default replacing all-zero bytes. With init true
        /// the database is skipped and the bytes are returned unchanged.
        /// </summary>
        public Color GetColor(int effect, bool init = false)
        {
            if (!init)
            {
                using (var db = new LiteDatabase(ColorHistoryDbPath))
                {
                    var col = db.GetCollection<ColorHistory>("ColorHistory");
                    var res = col.FindOne(o => o.Effect == effect);
                    if (res != null)
                    {
                        return res.CreateColor();
                    }
                    else
                    {//R 215 G27 B26 first color is default RGB
                        if (LightParam[16] == 0 && LightParam[17] == 0 && LightParam[18] == 0)
                        {
                            return Color.FromRgb(215, 27, 26);

                        }
                        return Color.FromRgb(LightParam[16], LightParam[17], LightParam[18]);
                    }
                }
            }
            else
            {
                // A default Color has alpha 0, so A is set to 0xff to make it opaque;
                // Color.FromRgb already does this in the other branch.
                var c = new Color();
                c.R = LightParam[16];
                c.G = LightParam[17];
                c.B = LightParam[18];
                c.A = 0xff;


                return c;
            }
        }

        /// <summary>
        /// Same lookup as GetColor but for the second color; with no record it does not fall back
        /// to bytes 20–22.
        /// </summary>
        public Color GetColorAlt(int effect, bool init = false)
        {
            if (!init)
            {
                using (var db = new LiteDatabase(ColorHistoryDbPath))
                {
                    var col = db.GetCollection<ColorHistory>("ColorHistory");
                    var res = col.FindOne(o => o.Effect == effect);
                    if (res != null)
                    {
                        return res.CreateAltColor();
                    }

                    else
                    {//R 0 G 0 B 0 second color is default RGB
                        return Color.FromRgb(0, 0, 0);
                    }

                }
            }
            else
            {
                var c = new Color();
                c.R = LightParam[20];
                c.G = LightParam[21];
                c.B = LightParam[22];
                c.A = 0xff;

                return c;
            }
        }

        internal int GetFrequency()
        {
            // Returned as stored; SetFrequency keeps it within 0–3.
            return LightParam[3];
        }

        /// <summary>
        /// Clamps to 0–3 before storing, e.g. 5 becomes 3 and -2 becomes 0, then sends the whole
        /// block.
        /// </summary>
        internal void SetFrequency(int value)
        {
            if (value < 0)
                value = 0;
            if (value > 3)
                value = 3;
            LightParam[3] = (byte)value;
            WriteLightingPacket(GetLigthingPacket());
        }

        public int GetBrightness()
        {
            return LightParam[2];
        }

        /// <summary>
        /// Steps brightness down and wraps: 2 → 1 → 0 → 2, while a value above 2 such as 5 just
        /// becomes 4. Only LightParam changes; nothing is sent, so the device sees it only with a
        /// later WriteLightingPacket.
        /// </summary>
        internal void ToggleLightingBrightness()
        {
            var li = LightParam[2];
            li = li > 0 ? (byte)(li - 1) : (byte)2;
            LightParam[2] = li;
        }

        protected void WriteLightingPacket(string lighting)
        {
            // String.Compare treats null as smaller than any string, so the initial null buffer
            // never matches. An identical packet is dropped, so the same block is never written
            // twice in a row.
            if (String.Compare(lighting, buffered_lighting_packet) != 0)
            {
                buffered_lighting_packet = lighting;
                // The MessageBus is looked up in Splat under this device's path, and the Base64
                // text is sent with "WriteLightingPacket" as its contract.
                MessageBus device = Locator.Current.GetService<MessageBus>(Device.DevicePath);
                device.SendMessage(lighting, "WriteLightingPacket");
                return;
            }
            Logger.Trace("Ignore Write");

        }

        /// <summary>
        /// Bytes 48–62 become 120 bits, least significant bit of byte 48 first; e.g. byte 48 = 0x05
        /// selects offsets 0 and 2. Each selected key whose action is a KBBaseAction adds its
        /// Scancode, and HashSet compares byte arrays by reference, so equal contents from
        /// different arrays are both kept.
        /// </summary>
        internal ISet<byte[]> GetCustomLightingOfSelectedKey()
        {
            BitArray selected = new BitArray(LightParam.Skip(48).Take(15).ToArray());
            var ret = new HashSet<byte[]>();
            foreach (var k in KeyMatrix)
            {
                // DeviceOffset must be below 120, or the BitArray indexer throws.
                if (selected[k.DeviceOffset])
                {
                    KBBaseAction a;
                    if ((a = k.KeyAction as KBBaseAction) != null)
                        ret.Add(a.Scancode);
                }
            }
            return ret;
        }

        /// <summary>
        /// Same as the overload above, but over a caller-supplied block and key set; this
        /// instance's fields are neither read nor changed.
        /// </summary>
        internal ISet<byte[]> GetCustomLightingOfSelectedKey(byte[] mLightParam, ISet<KeyPosition> mKeyMatrix)
        {
            BitArray selected = new BitArray(mLightParam.Skip(48).Take(15).ToArray());
            var ret = new HashSet<byte[]>();
            foreach (var k in mKeyMatrix)
            {
                if (selected[k.DeviceOffset])
                {
                    KBBaseAction a;
                    if ((a = k.KeyAction as KBBaseAction) != null)
                        ret.Add(a.Scancode);
                }
            }
            return ret;
        }

        internal void SetCustomLightingOfSelectedKey(ISet<IDeviceButtonAction> ligting_on_set)
        {
            // Starts with all 120 bits cleared, so any key not in the set ends up unselected; the
            // whole selection is replaced, not merged.
            BitArray selectKeys = new BitArray(120);

            foreach (var key in ligting_on_set)
            {
                // Matches by object identity between a key's KeyAction and the action's
                // CurrentAction, so an equal but different object is not found; each action has to
                // belong to a key in KeyMatrix for its DeviceOffset to be read below.
                var selected_key_position = KeyMatrix.FirstOrDefault(o =>
                {
                    if (o != null && key.CurrentAction is KBBaseAction b)
                        return ReferenceEquals(o.KeyAction, b);
                    return false;
                });
                Logger.Trace("Selected index = {0} , and key name = {1}", selected_key_position.DeviceOffset, key.CurrentAction.Name);
                selectKeys.Set(selected_key_position.DeviceOffset, true);

            }
            // CopyTo packs the 120 bits into 15 bytes, overwriting bytes 48–62 in the same bit
            // order GetCustomLightingOfSelectedKey reads.
            selectKeys.CopyTo(LightParam, 48);

            WriteLightingPacket(GetLigthingPacket());
        }

        /// <summary>
        /// Base64 of all 64 bytes, an 88-character string; it is both the payload and the
        /// comparison value in WriteLightingPacket.
        /// </summary>
        public string GetLigthingPacket()
        {
            return Convert.ToBase64String(LightParam);
        }

        /// <summary>
        /// Upsert keyed by effect index: an existing record keeps its second color, and a new one
        /// is inserted with only the primary fields, Effect and Channel 0 set.
        /// </summary>
        protected void SaveHistoryPrimaryColor(int effect, Color c)
        {
            using (var db = new LiteDatabase(ColorHistoryDbPath))
            {
                var col = db.GetCollection<ColorHistory>("ColorHistory");
                var res = col.FindOne(o => o.Effect == effect);
                if (res == null)
                {
                    col.Insert(new ColorHistory
                    {
                        R = c.R,
                        G = c.G,
                        B = c.B,
                        Effect = effect,
                        Channel = 0
                    });
                }
                else
                {
                    res.R = c.R;
                    res.G = c.G;
                    res.B = c.B;
                    col.Update(res);
                }
            }
        }

        /// <summary>
        /// Upsert keyed by effect index: an existing record keeps its primary color, and a new one
        /// gets only the second color fields, Effect and Channel 0.
        /// </summary>
        protected void SaveHistoryAuxColor(int effect, Color c_alt)
        {
            using (var db = new LiteDatabase(ColorHistoryDbPath))
            {
                var col = db.GetCollection<ColorHistory>("ColorHistory");
                var res = col.FindOne(o => o.Effect == effect);
                if (res == null)
                {
                    col.Insert(new ColorHistory
                    {
                        Effect = effect,
                        Channel = 0,
                        RAlt = c_alt.R,
                        GAlt = c_alt.G,
                        BAlt = c_alt.B
                    });
                }
                else
                {
                    res.RAlt = c_alt.R;
                    res.GAlt = c_alt.G;
                    res.BAlt = c_alt.B;
                    col.Update(res);
                }
            }
        }

        /// <summary>
        /// Stores both colors in one upsert under the effect index; SetLightingEffect calls it
        /// after applying the effect.
        /// </summary>
        protected void SaveHistoryColor(int effect, Color c, Color c_alt)
        {
            using (var db = new LiteDatabase(ColorHistoryDbPath))
            {
                var col = db.GetCollection<ColorHistory>("ColorHistory");
                var res = col.FindOne(o => o.Effect == effect);
                if (res == null)
                {
                    col.Insert(new ColorHistory
                    {
                        R = c.R,
                        G = c.G,
                        B = c.B,
                        Effect = effect,
                        Channel = 0,
                        RAlt = c_alt.R,
                        GAlt = c_alt.G,
                        BAlt = c_alt.B
                    });
                }
                else
                {
                    res.R = c.R;
                    res.G = c.G;
                    res.B = c.B;
                    res.RAlt = c_alt.R;
                    res.GAlt = c_alt.G;
                    res.BAlt = c_alt.B;
                    col.Update(res);
                }
            }
        }

    }
}
