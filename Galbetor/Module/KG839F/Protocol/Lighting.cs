/*
 * Holds a keyboard's lighting state as a raw parameter block of 53 bytes read at construction. It
 * translates between that block and a fixed list of named effects, whose list positions are the
 * effect numbers callers pass around. Setters change bytes in the block, save the chosen colors
 * per effect in a LiteDB history file, and then push the whole block, Base64-encoded, to a message
 * bus resolved for the device path. Byte 0 holds the device's effect code, several three-byte
 * slots hold colors, byte 12 holds a speed level, and bytes from 38 on form a per-key bitmap.
 * Color getters prefer the saved history over the block unless asked for the initial values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using System.Linq;
using System.Windows.Media;

using ReactiveUI;
using Splat;

using LiteDB;
using System.Windows;
using Galbetor.UI.KeyLayout;

namespace Galbetor.Module.KG839F.Protocol
{
    public class Lighting
    {
		private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Each history read or write opens and disposes its own LiteDatabase on this file rather
        /// than keeping one open.
        /// </summary>
        protected string ColorHistoryDbPath = Galbetor.Utility.CommonPath.GetFilePath("sytemex_user_KG839F_color.db");
        #region Effect
        /// <summary>
        /// The order here defines the effect index used everywhere: surfing is 0, static 4,
        /// customize 5, off 9. History records are keyed by this index, so reordering changes which
        /// saved colors belong to which effect. Each action gets the instance and both colors, but
        /// only static, breathing and customize use the primary color, and none uses the alternate.
        /// </summary>
        private static List<(string id, string option , Action<Lighting , Color, Color > act)> Effects { get; } = new List<(string, string, Action<Lighting,Color,Color>)> {
                ("surfing"          , Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.Surfing")        , (Lighting l, Color c, Color c_alt) => l.SetEffectSurfing(c) ),
                ("drifting"         , Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.Drifting")        , (Lighting l, Color c, Color c_alt) => l.SetEffectDrifting(c) ),
                ("breathing_rainbow", Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.BreathingRainbow"), (Lighting l, Color c, Color c_alt) => l.SetEffectBreathingRainbow(c) ),
                ("breathing"        , Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.Breathing")       , (Lighting l, Color c, Color c_alt) => l.SetEffectBreathing(c)  ),
                ("static"           , Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.Static")          , (Lighting l, Color c, Color c_alt) => l.SetEffectStatic(c) ),
                ("customize"        , Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.Customize")       , (Lighting l, Color c, Color c_alt) => l.SetEffectCustomize(c) ),
                ("laser"            , Legion.Haller.Internationalization.FindString("Legion.Keyboard.Lighting.Laser")           , (Lighting l, Color c, Color c_alt) => l.SetEffectLaser(c) ),
                ("rotate"           , Legion.Haller.Internationalization.FindString("sytemex.Keyboard.Lighting.Rotate")          , (Lighting l, Color c, Color c_alt) => l.SetEffectRotate(c) ),
                ("colorful_cycle"   , Legion.Haller.Internationalization.FindString("sytemex.Keyboard.Lighting.ColorfulCycle")   , (Lighting l, Color c, Color c_alt) => l.SetEffectColorfulCycle(c) ),
                ("off"              , Legion.Haller.Internationalization.FindString("Legion.Mouse.Lighting.Off")                , (Lighting l, Color c, Color c_alt) => l.SetEffectOff() )
            };
    
        /// <summary>
        /// Display strings in the same order as Effects, so position i here labels Effects[i]. The
        /// static constructor fills the list once, and it runs after the Effects initializer.
        /// </summary>
        public static List<string> EffectOptions { get; } = new List<string>();
        static Lighting() {
            foreach( var i in Effects ) {
                var option = i.option;
                EffectOptions.Add(option);
            }
        }
        #endregion
        #region Effect Setter
        /// <summary>
        /// True only while byte 0 decodes to customize, the effect that goes with the per-key
        /// bitmap.
        /// </summary>
        internal bool IsLayoutEnable()
        {
            if ( GetEffect() == GetEffectByName("customize") )
                return true;
            return false;
        }
        /// <summary>
        /// value is an Effects index, not a device code. An index outside 0–9 throws from the list
        /// indexer before anything is saved or sent. The action writes the code into byte 0, plus
        /// colors for some effects. The colors are saved under that index, and the full block is
        /// sent last so it carries the new state.
        /// </summary>
        internal void SetLightingEffect(int value, Color c , Color c_alt)
        {
            Logger.Trace("lighting {0}", value);
            Effects[value].act(this , c , c_alt );
            SaveHistoryColor(value , c , c_alt );
            WriteLightingPacket( GetLigthingPacket() );
        }

        /// <summary>
        /// Writes R, G, B in that order to bytes 20–22 whatever the effect, unlike the primary
        /// color slots, which hold blue first.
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
        /// Only static and the breathing/customize pair have a color slot in the block. For any
        /// other effect the color is still saved to history, and the unchanged block goes to
        /// WriteLightingPacket, which drops it when it matches the last one sent.
        /// </summary>
        internal void SetPrimaryColor(int effect, Color value)
        {
            // Static keeps blue, green, red in bytes 2, 3, 4. Breathing and customize share bytes
            // 17, 18, 19 in the same reversed order, so a color set for one of those two is also
            // seen by the other.
            if (effect == GetEffectByName("static"))
            {
                LightParam[4] = value.R;
                LightParam[3] = value.G;
                LightParam[2] = value.B;
            } else if (effect == GetEffectByName("breathing") || effect == GetEffectByName("customize")) {
                LightParam[19] = value.R;
                LightParam[18] = value.G;
                LightParam[17] = value.B;
            }
            SaveHistoryPrimaryColor(effect, value);
            WriteLightingPacket(GetLigthingPacket());
        }

        #endregion
        #region  Effect adjust
        /// <summary>
        /// The effect setters change the block only in memory; SetLightingEffect sends it
        /// afterwards. Code 9 decodes back to off in GetEffect.
        /// </summary>
        public void SetEffectOff() {
            LightParam[0] = 9;
        }

        public void SetEffectStatic(Color c) {
            LightParam[4] = (byte) c.R;
            LightParam[3] = (byte) c.G;
            LightParam[2] = (byte) c.B;
            LightParam[0] = 1;
        }

        public void SetEffectSpiral() {
        }

        /// <summary>
        /// Effects without a color slot only set the code in byte 0. The color argument exists to
        /// fit the shared action signature in Effects.
        /// </summary>
        public void SetEffectLaser(Color c) {
            LightParam[0] = 3;
        }

        public void SetEffectSurfing(Color c) {
            LightParam[0] = 2;
        }

        public void SetEffectRotate(Color c) {
            LightParam[0] = 7;
        }

        public void SetEffectColorfulCycle(Color c) {
            LightParam[0] = 0;
        }

        public void SetEffectDrifting(Color c) {
            LightParam[0] = 6;
        }

        /// <summary>
        /// Writes the same color bytes as SetEffectBreathing and differs only in code 8 instead of
        /// 4.
        /// </summary>
        public void SetEffectCustomize(Color c) {
            LightParam[19] = (byte) c.R;
            LightParam[18] = (byte) c.G;
            LightParam[17] = (byte) c.B;
            LightParam[0] = 8;
        }

        public void SetEffectBreathing(Color c) {
            LightParam[19] = (byte) c.R;
            LightParam[18] = (byte) c.G;
            LightParam[17] = (byte) c.B;
            LightParam[0] = 4;
        }

        /// <summary>
        /// Uses the same code as breathing, so GetEffect reports the result as breathing.
        /// </summary>
        public void SetEffectFadingTrace(Color c) {
            LightParam[0] = 4;
        }

        /// <summary>
        /// Writes fixed values to bytes 2–4 and to six three-byte slots starting at 20, 24, 28, 32,
        /// 36 and 40. The byte after each slot, such as 23 or 27, is left as it was. In the code
        /// shown, SetEffectStarlight is the only caller.
        /// </summary>
        protected void SetColorfull()
        {
            LightParam[2] = 255;
            LightParam[3] = 0;
            LightParam[4] = 0;
            LightParam[20] = 255;
            LightParam[21] = 255;
            LightParam[22] = 255;
            LightParam[24] = 0;
            LightParam[25] = 255;
            LightParam[26] = 0;
            LightParam[28] = 0;
            LightParam[29] = 0;
            LightParam[30] = 255;
            LightParam[32] = 255;
            LightParam[33] = 0;
            LightParam[34] = 255;
            LightParam[36] = 255;
            LightParam[37] = 255;
            LightParam[38] = 0;
            LightParam[40] = 0;
            LightParam[41] = 255;
            LightParam[42] = 255;
        }


        public void SetEffectBreathingRainbow(Color c) {
            LightParam[0] = 5;
        }


        public void SetEffectStarlight() {
            SetColorfull();
            LightParam[0] = 9;
        }

        /// <summary>
        /// Writes code 10, which has no case in GetEffect, so GetEffect returns -1 afterwards.
        /// </summary>
        public void SetEffectStartlightDualColors(Color c ,Color c_alt ) {
            LightParam[0] = 10;
        }

        #endregion
        #region Effect info
        /// <summary>
        /// The block as read from the device and as sent back. Its length comes from the reader: 53
        /// bytes when the stream holds enough.
        /// </summary>
        public byte[] LightParam;
        /// <summary>
        /// GetLigthingPacket recomputes this as 0 for off and 1 otherwise. It is not part of the
        /// encoded bytes.
        /// </summary>
        public int LightSwitch;
        /// <summary>
        /// Key positions whose DeviceOffset is the bit number in the per-key bitmap.
        /// </summary>
        public ISet<KeyPosition> KeyMatrix;
        private readonly Service.PrimitiveDevice Device;

        /// <summary>
        /// Consumes the next 53 bytes of reader, or fewer at end of stream, so the caller must
        /// position the reader at the start of the lighting block.
        /// </summary>
        public Lighting(System.IO.BinaryReader reader, ISet<KeyPosition> Matrix, Service.PrimitiveDevice device , byte light_switch )
        {
            LightParam = reader.ReadBytes(53);
            Device = device;
            this.KeyMatrix = Matrix;
            this.LightSwitch = light_switch;
        }

        /// <summary>
        /// Linear search by id. For an unknown name, FirstOrDefault returns the default tuple,
        /// which IndexOf does not find, so the result is -1.
        /// </summary>
        protected static int GetEffectByName(string name) {
            var replaced = Effects.Where(e => e.id == name ).FirstOrDefault();
            return Effects.IndexOf(replaced);
        }

        /// <summary>
        /// Maps the device code in byte 0 to an Effects index. For example, code 1 gives "static",
        /// which is index 4. Codes above 9 give -1.
        /// </summary>
        public int GetEffect() {
            switch ( LightParam[0] )
            {
                case 0: return GetEffectByName("colorful_cycle");
                case 1: return GetEffectByName("static");
                case 2: return GetEffectByName("surfing");
                case 3: return GetEffectByName("laser");
                case 4: return GetEffectByName("breathing");
                case 5: return GetEffectByName("breathing_rainbow");
                case 6: return GetEffectByName("drifting");
                case 7: return GetEffectByName("rotate");
                case 8: return GetEffectByName("customize");
                case 9: return GetEffectByName("off");
                default :
                    return -1;
            }
        }

        /// <summary>
        /// Same table as the instance overload, applied to a code the caller supplies, so no block
        /// is needed.
        /// </summary>
        public static int GetEffect( byte val) {
            switch (val)
            {
                case 0: return GetEffectByName("colorful_cycle");
                case 1: return GetEffectByName("static");
                case 2: return GetEffectByName("surfing");
                case 3: return GetEffectByName("laser");
                case 4: return GetEffectByName("breathing");
                case 5: return GetEffectByName("breathing_rainbow");
                case 6: return GetEffectByName("drifting");
                case 7: return GetEffectByName("rotate");
                case 8: return GetEffectByName("customize");
                case 9: return GetEffectByName("off");
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Only the three effects with a primary color slot report color as editable. This must
        /// stay in step with LightColor and SetPrimaryColor.
        /// </summary>
        public bool IsColorEnable() {
            var effect = GetEffect();
            if ( effect == GetEffectByName("static") ||
                    effect == GetEffectByName("customize") ||
                    effect == GetEffectByName("breathing") )
                    return true;
            return false;
        }

        public bool IsColorAltEnable() {
                return false;
        }

        /// <summary>
        /// These effects are the ones that take the speed level in byte 12.
        /// </summary>
        public bool IsFrequencyEnable() {
            var effect = GetEffect();
            if ( effect == GetEffectByName("laser") ||
                effect == GetEffectByName("drifting") ||
                effect == GetEffectByName("breathing") ||
                effect == GetEffectByName("breathing_rainbow") ||
                effect == GetEffectByName("surfing") ||
                effect == GetEffectByName("rotate") 
            )
                    return true;
            return false;
        }

        /// <summary>
        /// Reads the current effect's reversed slot back into R, G, B order; static's bytes 4, 3, 2
        /// become result 0, 1, 2. Effects without a slot return three zeros.
        /// </summary>
        private byte[] LightColor()
        {
            var result = new byte[3];
            var effect = GetEffect();
            if (effect == GetEffectByName("static"))
            {
                result[0] = LightParam[4];
                result[1] = LightParam[3];
                result[2] = LightParam[2];
            }
            else if ( effect == GetEffectByName("breathing") || effect == GetEffectByName("customize") )
            {
                result[0] = LightParam[19];
                result[1] = LightParam[18];
                result[2] = LightParam[17];
            }
            return result;
        }

        /// <summary>
        /// With init, the color comes straight from the block. Otherwise a history record for
        /// effect wins. With no record, the block color is used, and an all-zero block color is
        /// replaced by the fixed fallback 215, 27, 26. Every effect without a slot gives all zeros.
        /// The record is chosen by the effect argument, while the block color always follows the
        /// effect currently in byte 0.
        /// </summary>
        public Color GetColor(int effect, bool init = false)
        {
            var qty = LightColor();
            if (init)
                return new Color { R = qty[0], G = qty[1], B = qty[2], A = 255 };
            else
            {
                using (var db = new LiteDatabase(ColorHistoryDbPath))
                {
                    var col = db.GetCollection<ColorHistory>("ColorHistory");
                    var replaced = col.FindOne(o => o.Effect == effect);
                    if ( replaced != null ) {
                        return replaced.CreateColor() ;
                    }
                    if ( qty[0] == 0 && qty[1] == 0 && qty[2] == 0 )
                    {
                        return Color.FromRgb( 215 , 27 , 26 );
                    }
                    return Color.FromRgb(qty[0], qty[1], qty[2] );
                }
            }
        }

        /// <summary>
        /// Without init, returns the saved alternate color for effect, or black when there is no
        /// record. With init, returns the primary block color, because no alternate slot is read
        /// from the block here.
        /// </summary>
        public Color GetColorAlt(int effect, bool init = false)
        {
            if (!init)
            {
                using (var db = new LiteDatabase(ColorHistoryDbPath))
                {
                    var col = db.GetCollection<ColorHistory>("ColorHistory");
                    var replaced = col.FindOne(o => o.Effect == effect);
                    if ( replaced != null ) {
                        return replaced.CreateAltColor();
                    }
                    return Color.FromRgb(  0, 0, 0 );
                }
            }
            else
            {
                var qty = LightColor();
                return new Color { R = qty[0], G = qty[1], B = qty[2], A = 255 };
            }

        }

        /// <summary>
        /// Byte 12 stores the speed inverted, and the level is |b − 3|: for example, byte 1 gives
        /// level 2 and byte 3 gives 0.
        /// </summary>
        internal int GetFrequency()
        {
            return Math.Abs( LightParam[12] - 3 );
        }

        /// <summary>
        /// Clamps to 0–3 and stores 3 − value, so level 0 becomes byte 3 and level 3 becomes byte
        /// 0. Then it sends the block.
        /// </summary>
        internal void SetFrequency(int value) {
            if (value < 0)
                value = 0;
            if ( value > 3 )
                value = 3;
            value = Math.Abs(value - 3);
            var data = (byte) value;
            LightParam[12] = data;
            WriteLightingPacket( GetLigthingPacket() );
        }

        /// <summary>
        /// Reads the same byte 12 as GetFrequency, but raw, without the inversion.
        /// </summary>
        public int GetBrightness()
        {
            return LightParam[12];
        }

        /// <summary>
        /// Steps byte 12 down by one and wraps 0 back to 2, so 2 → 1 → 0 → 2. A value above 2
        /// counts down first. Nothing is sent here, so the change reaches the device with the next
        /// packet that is written.
        /// </summary>
        internal void ToggleLightingBrightness()
        {
            byte brightness = LightParam[12];
            if (brightness > 0)
                brightness--;
            else
                brightness = 2;
            LightParam[12] = brightness;
        }
        #endregion
        /// <summary>
        /// The last string handed to the bus. It starts as null, and String.Compare ranks any
        /// non-null string above null, so the first packet always goes out.
        /// </summary>
        protected string buffered_lighting_packet;

        /// <summary>
        /// Resolves the bus from Splat's locator with the device path as contract and sends under
        /// the "WriteLightingPacket" contract. A packet identical to the previous one is skipped,
        /// so resending an unchanged block costs nothing.
        /// </summary>
        public void WriteLightingPacket(string lighting) {
            var messenger = Splat.Locator.Current.GetService<MessageBus>(Device.DevicePath);
            if ( String.Compare(lighting, buffered_lighting_packet) != 0) {
                buffered_lighting_packet = lighting;
                messenger.SendMessage(lighting, "WriteLightingPacket");
            } else {
                Logger.Trace("Ignore Write");
            }
        }

        /// <summary>
        /// Takes the bytes from 38 on, at most 16, as a BitArray. A full 53-byte block yields 15
        /// bytes, or 120 bits. Bit n is bit n % 8 (lowest first) of byte 38 + n / 8. The method
        /// collects the scancode of each keyboard-action key whose DeviceOffset bit is set. The
        /// HashSet compares the byte arrays by reference, not content.
        /// </summary>
        internal ISet<byte[]> GetCustomLightingOfSelectedKey()
        {
            var payload = new BitArray( LightParam.Skip(38).Take(16).ToArray() );
            var ret = new HashSet<byte[]>();
            foreach (var keyPosition in KeyMatrix) {
                if (
                    payload[ keyPosition.DeviceOffset ]
                ) 
                {
                    if (keyPosition.KeyAction is UI.KeyAction.Keyboard.KBBaseAction action)
                        ret.Add(action.Scancode);
                }
            }
            return ret;
        }

        /// <summary>
        /// Same bitmap decoding as the overload above, but applied to a block and key matrix the
        /// caller passes in rather than this instance's fields.
        /// </summary>
        internal ISet<byte[]> GetCustomLightingOfSelectedKey(byte[] mLightParam , ISet<KeyPosition> mKeyMatrix )
        {
            var payload = new BitArray(mLightParam.Skip(38).Take(16).ToArray() );
            var ret = new HashSet<byte[]>();
            foreach (var keyPosition in mKeyMatrix) {
                if (
                    payload[keyPosition.DeviceOffset] 
                ) {
                    
                    if (keyPosition.KeyAction is UI.KeyAction.Keyboard.KBBaseAction action)
                        ret.Add(action.Scancode);

                }
            }
            return ret;
        }

        /// <summary>
        /// Builds a fresh 120-bit map, so every key not in the set ends up off. Each entry is
        /// matched to the KeyMatrix position that holds the very same keyboard action object,
        /// compared by reference. Its DeviceOffset bit is set, and the 15 resulting bytes overwrite
        /// bytes 38–52 before the block is sent.
        /// </summary>
        internal void SetCustomLightingOfSelectedKey(ISet<UI.KeyAction.IDeviceButtonAction> ligting_on_set)
        {
            var BA = new BitArray(120);
            foreach( var k in ligting_on_set )
            {
                var replaced = KeyMatrix.FirstOrDefault( o => {
                    if ( o != null && k.CurrentAction is UI.KeyAction.Keyboard.KBBaseAction action) {
                        return ReferenceEquals(o.KeyAction, action);
                    }
                    return false;
                });
                Logger.Trace("Selected index = {0} , and key name = {1}", replaced.DeviceOffset , k.CurrentAction.Name);
                BA.Set( replaced.DeviceOffset , true );
            }
            BA.CopyTo(LightParam, 38);
            WriteLightingPacket(GetLigthingPacket());
        }

        /// <summary>
        /// Updates LightSwitch as a side effect, then Base64-encodes the block as it stands. The
        /// result is the string that WriteLightingPacket compares and sends.
        /// </summary>
        public string GetLigthingPacket()
        {
            if ( this.GetEffect() == GetEffectByName("off") ) {
                LightSwitch = 0;
            } else {
                LightSwitch = 1;
            }
            return Convert.ToBase64String(GetLigthingData());
        }

        /// <summary>
        /// Returns the live array itself, so a caller's changes to it alter this object's block.
        /// </summary>
        public byte[] GetLigthingData() {
            return LightParam;
        }

        #region History
        /// <summary>
        /// Keeps one record per effect index with Channel 0. It inserts a record when none exists;
        /// otherwise it updates only the primary channels and leaves the alternate ones as saved.
        /// </summary>
        protected void SaveHistoryPrimaryColor(int effect, Color c)
        {
            using (var db = new LiteDatabase(ColorHistoryDbPath))
            {
                var col = db.GetCollection<ColorHistory>("ColorHistory");
                var replaced = col.FindOne(o => o.Effect == effect);
                if ( replaced == null )
                {
                    col.Insert(new ColorHistory {
                        R = c.R,
                        G = c.G,
                        B = c.B,
                        Effect = effect,
                        Channel = 0,
                    });
                }
                else
                {
                    replaced.R = c.R;
                    replaced.G = c.G;
                    replaced.B = c.B;
                    col.Update(replaced);
                }
            }
        }

        /// <summary>
        /// Same lookup as SaveHistoryPrimaryColor, but writes only the alternate channels. A newly
        /// inserted record leaves its primary channels at their defaults.
        /// </summary>
        protected void SaveHistoryAuxColor(int effect, Color c_alt)
        {
            using (var db = new LiteDatabase(ColorHistoryDbPath))
            {
                var col = db.GetCollection<ColorHistory>("ColorHistory");
                var replaced = col.FindOne(o => o.Effect == effect);
                if (replaced == null)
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
                    replaced.RAlt =c_alt.R;
                    replaced.GAlt = c_alt.G;
                    replaced.BAlt = c_alt.B;
                    col.Update(replaced);
                }
            }
        }

        /// <summary>
        /// Writes both colors into the effect's single record. SetLightingEffect calls it after
        /// every effect change.
        /// </summary>
        protected void SaveHistoryColor(int effect, Color c, Color c_alt)
        {
            using (var db = new LiteDatabase(ColorHistoryDbPath))
            {
                var col = db.GetCollection<ColorHistory>("ColorHistory");
                var replaced = col.FindOne(o => o.Effect == effect);
                if (replaced == null)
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
                    replaced.R = c.R;
                    replaced.G = c.G;
                    replaced.B = c.B;
                    replaced.RAlt =c_alt.R;
                    replaced.GAlt = c_alt.G;
                    replaced.BAlt = c_alt.B;
                    col.Update(replaced);
                }
            }
        }
        #endregion
    }
}
