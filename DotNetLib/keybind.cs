/*
 * Keeps named keyboard shortcuts, turns them to and from text such as "Shift Ctrl F5", and runs
 * their callbacks when a matching key arrives. Each shortcut is a set of Shift, Ctrl and Alt flags
 * plus a virtual-key code. KeyBinds owns the binds in a map keyed by name. ReadXml fills that map
 * from saved text, Create then attaches a callback to each bind by name, and Bind compares the
 * current modifier state and a key code against every bind. KeyBind shares two static lookup
 * tables between all its instances, built on first use, so special keys are written by name and
 * other keys as their own character.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

namespace Mery.DotNetLib
{
    public class KeyBind
    {
        /// <summary>
        /// Callback signature for a bind: it receives the window handle passed to KeyBinds.Bind and
        /// the bind that matched.
        /// </summary>
        public delegate void BindProcessImpl(IntPtr hwnd, KeyBind bind);
        /// <summary>
        /// Pairs a virtual-key code, stored as a char like KeyBind.Key, with the word used for it
        /// in command text.
        /// </summary>
        private class CodeExp
        {
            public readonly char Code;
            public readonly string Exp;
            public CodeExp(DllInstanceBase.VIRTUAL_KEY code, string exp)
            { 
                this.Code = (char)code;
                this.Exp = exp;
            }
        };
        /// <summary>
        /// Keys listed here are written and read by name in command text; a key absent from this
        /// table is written as its own character.
        /// </summary>
        private static readonly CodeExp[] CODE_EXP = new CodeExp[]{
           new CodeExp(DllInstanceBase.VIRTUAL_KEY.VK_BACK     , "BackSpace" ),
           new CodeExp(DllInstanceBase.VIRTUAL_KEY.VK_TAB      , "Tab"       ),
           new CodeExp(DllInstanceBase.VIRTUAL_KEY.VK_RETURN   , "Enter"     ),
           new CodeExp(DllInstanceBase.VIRTUAL_KEY.VK_MENU     , "Menu"      ),
           new CodeExp(DllInstanceBase.VIRTUAL_KEY.VK_PAUSE    , "Pause"     ),
           new CodeExp(DllInstanceBase.VIRTUAL_KEY.VK_KANA     , "Kana"      ),
           new CodeExp(DllInstanceBase.VIRTUAL_KEY.VK_ESCAPE   , "Escape"    ),
           new CodeExp(DllInstanceBase.VIRTUAL_KEY.VK_CONVERT  , "Convert"   ),
           new CodeExp(DllInstanceBase.VIRTUAL_KEY.VK_NONCONVERT, "NonConvert" ),
           new CodeExp(DllInstanceBase.VIRTUAL_KEY.VK_ACCEPT   , "Accept"    ),
           new CodeExp(DllInstanceBase.VIRTUAL_KEY.VK_SPACE    , "Space"     ),
           new CodeExp(DllInstanceBase.VIRTUAL_KEY.VK_END      , "End"       ),
           new CodeExp(DllInstanceBase.VIRTUAL_KEY.VK_HOME     , "Home"      ),
           new CodeExp(DllInstanceBase.VIRTUAL_KEY.VK_LEFT     , "Left"      ),
           new CodeExp(DllInstanceBase.VIRTUAL_KEY.VK_UP       , "Up"        ),
           new CodeExp(DllInstanceBase.VIRTUAL_KEY.VK_RIGHT    , "Right"     ),
           new CodeExp(DllInstanceBase.VIRTUAL_KEY.VK_DOWN     , "Down"      ),
           new CodeExp(DllInstanceBase.VIRTUAL_KEY.VK_PRINT    , "Print"     ),
           new CodeExp(DllInstanceBase.VIRTUAL_KEY.VK_INSERT   , "Insert"    ),
           new CodeExp(DllInstanceBase.VIRTUAL_KEY.VK_DELETE   , "Delete"    ),
           new CodeExp(DllInstanceBase.VIRTUAL_KEY.VK_HELP     , "Help"      ),
           new CodeExp(DllInstanceBase.VIRTUAL_KEY.VK_F1       , "F1"        ),
           new CodeExp(DllInstanceBase.VIRTUAL_KEY.VK_F2       , "F2"        ),
           new CodeExp(DllInstanceBase.VIRTUAL_KEY.VK_F3       , "F3"        ),
           new CodeExp(DllInstanceBase.VIRTUAL_KEY.VK_F4       , "F4"        ),
           new CodeExp(DllInstanceBase.VIRTUAL_KEY.VK_F5       , "F5"        ),
           new CodeExp(DllInstanceBase.VIRTUAL_KEY.VK_F6       , "F6"        ),
           new CodeExp(DllInstanceBase.VIRTUAL_KEY.VK_F7       , "F7"        ),
           new CodeExp(DllInstanceBase.VIRTUAL_KEY.VK_F8       , "F8"        ),
           new CodeExp(DllInstanceBase.VIRTUAL_KEY.VK_F9       , "F9"        ),
           new CodeExp(DllInstanceBase.VIRTUAL_KEY.VK_F10      , "F10"       ),
           new CodeExp(DllInstanceBase.VIRTUAL_KEY.VK_F11      , "F11"       ),
           new CodeExp(DllInstanceBase.VIRTUAL_KEY.VK_F12      , "F12"       ),
           new CodeExp(DllInstanceBase.VIRTUAL_KEY.VK_NUMLOCK  , "NumLock"   ),
           new CodeExp(DllInstanceBase.VIRTUAL_KEY.VK_SCROLL   , "Scroll"    ),
        };

        /// <summary>
        /// CodeMap maps upper-case names to codes for parsing, and ExpMap maps codes back to names
        /// for writing; InitializeMap fills both once for all instances.
        /// </summary>
        private static Dictionary<string, char> CodeMap = new Dictionary<string, char>();
        private static Dictionary<char, string> ExpMap = new Dictionary<char, string>();
        /// <summary>
        /// Fills both maps from CODE_EXP on the first call; a non-empty CodeMap means this is done,
        /// so later calls return at once. Names are keyed upper-case because SetCommand upper-cases
        /// the whole command before lookup. Every name and every code in CODE_EXP must be distinct,
        /// as Dictionary.Add throws on a repeated key.
        /// </summary>
        private void InitializeMap()
        {
            if(CodeMap.Count > 0)
                return;
            foreach(CodeExp ce in CODE_EXP)
            {
                CodeMap.Add(ce.Exp.ToUpper(), ce.Code );
                ExpMap.Add(ce.Code, ce.Exp );
            }
        }

        #region -- public property --
        public string Name
        {
            get;
            private set;
        }
        public bool Ctrl
        {
            get;
            private set;
        }
        public bool Alt
        {
            get;
            private set;
        }
        public bool Shift
        {
            get;
            private set;
        }
        public char Key
        {
            get;
            private set;
        }
        /// <summary>
        /// True only for binds built by KeyBinds.ReadXml; KeyBinds.Create replaces the callback
        /// only on such binds.
        /// </summary>
        public bool IsLoaded 
        {
            get;
            internal set;
        }

        /// <summary>
        /// Null for binds loaded from XML until Create supplies one; KeyBinds.Bind skips any bind
        /// whose callback is null.
        /// </summary>
        internal BindProcessImpl BindProcess;
        #endregion

        #region -- public method --

        /// <summary>
        /// Only code in this assembly can construct a bind; a new bind has no modifiers and Key
        /// '\0' until SetKey or SetCommand fills them.
        /// </summary>
        internal KeyBind(string name, BindProcessImpl process )
        {
            this.IsLoaded = false;
            this.Name = name;
            this.BindProcess = process;
        }
        public void SetKey(bool shift, bool ctrl, bool alt, int key )
        {
            this.Ctrl = ctrl;
            this.Shift = shift;
            this.Alt = alt;
            // The virtual-key code is stored as given; upper-casing it would turn VK_F1-VK_F11
            // (0x70-0x7A) into 'P'-'Z'.
            this.Key = (char)key;
        }

        /// <summary>
        /// Builds the text that WriteXml saves and SetCommand parses, with modifiers always in the
        /// order Shift, Ctrl, Alt. For example, Shift and Alt with Key set to the VK_F5 code give
        /// "Shift Alt F5", and Ctrl alone with 'S' gives "Ctrl S".
        /// </summary>
        public string GetCommand()
        {
            string ret = "";
            if (this.Shift)
                ret += "Shift";
            if (this.Ctrl)
            {
                if (!string.IsNullOrEmpty(ret))
                    ret += " ";
                ret += "Ctrl";
            }
            if (this.Alt)
            {
                if (!string.IsNullOrEmpty(ret))
                    ret += " ";
                ret += "Alt";
            }
            // A single space separates the modifiers from the key; with no modifier the key name
            // stands alone.
            if(!string.IsNullOrEmpty(ret))
                ret += " ";
            this.InitializeMap();
            if (ExpMap.ContainsKey(this.Key))
                ret += ExpMap[this.Key];
            else
                ret += this.Key.ToString();

            return ret;
        }
        /// <summary>
        /// Upper-cases the text, splits it on single spaces and clears every field before reading
        /// the words, so anything not named ends up false or '\0'. Each word is either a modifier
        /// or else the key, and a later key word replaces an earlier one. For example, "ctrl shift
        /// f5" sets Ctrl and Shift and the VK_F5 code, "alt x" sets Alt and 'X', and an unlisted
        /// word such as "abc" keeps only its first letter, 'A'.
        /// </summary>
        public void SetCommand(string command)
        {
            string[] strs = command.ToUpper().Split(' ');
            this.Ctrl = this.Alt = this.Shift = false;
            this.Key = '\0';
            foreach (string str in strs)
            {
                switch (str)
                {
                    case "SHIFT":
                        this.Shift = true;
                        continue;
                    case "CTRL":
                        this.Ctrl = true;
                        continue;
                    case "ALT":
                        this.Alt = true;
                        continue;
                    default:
                        this.InitializeMap();
                        char c;
                        // Names from CODE_EXP take priority over the first-character rule, so "F1"
                        // becomes the function key rather than 'F'.
                        if (!CodeMap.TryGetValue(str.ToUpper(), out c))
                            c = char.ToUpper(str[0]);
                        this.Key = c;
                        break;
                }
            }
        }

        #endregion
    }
    public class KeyBinds :System.Xml.Serialization.IXmlSerializable
    {
        /// <summary>
        /// Returns the bind already stored under this name, or else adds and returns a new one. An
        /// existing bind gets the new callback only if it came from ReadXml, so its saved key
        /// combination is kept. A second Create for a bind that Create itself made keeps the first
        /// callback.
        /// </summary>
        public KeyBind Create(string name, KeyBind.BindProcessImpl process)
        {
            if (KeyMap.ContainsKey(name))
            {
                KeyBind bindold = KeyMap[name];
                if (bindold.IsLoaded)
                    bindold.BindProcess = process;
                return bindold;
            }

            KeyBind bind = new KeyBind(name, process);
            KeyMap.Add(name, bind);
            
            return bind;
        }
        public KeyBind this[string name]
        {
            get { return KeyMap[name]; }
        }

        /// <summary>
        /// Runs every bind whose modifier flags equal the keys held right now and whose key equals
        /// keycode, and returns whether any of them ran. The flags must match exactly: a Ctrl-only
        /// bind does not fire while Shift is also held. Two binds with the same combination both
        /// run.
        /// </summary>
        public bool Bind(IntPtr hwnd, int keycode)
        {
            bool ctrl  = (Control.ModifierKeys & Keys.Control) == Keys.Control;
            bool shift = (Control.ModifierKeys & Keys.Shift  ) == Keys.Shift;
            bool alt   = (Control.ModifierKeys & Keys.Alt    ) == Keys.Alt;
            bool ret = false;

            foreach(KeyBind bind in KeyMap.Values )
            {
                // SetCommand upper-cases letters, as their virtual-key codes are, so a lower-case
                // keycode never matches a letter bind.
                if (bind.Shift == shift && bind.Ctrl == ctrl && bind.Alt == alt && bind.Key == keycode && bind.BindProcess != null )
                {
                    bind.BindProcess(hwnd, bind);
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Keyed by bind name; the Dictionary.Add calls in Create and ReadXml throw on a name that
        /// is already present.
        /// </summary>
        private Dictionary<string, KeyBind> KeyMap = new Dictionary<string, KeyBind>();

        /// <summary>
        /// No schema is provided; IXmlSerializable allows null here.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Expects a wrapper element holding one KeyMap element, inside which Name and Bind
        /// elements alternate; each wraps a string written by XmlSerializer, as WriteXml produces.
        /// Each pair becomes a bind parsed by SetCommand, with no callback and IsLoaded set, so
        /// that Create can later attach callbacks by name.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // An empty wrapper holds no map, so once the reader steps past it there is nothing
            // more to read.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();
            if (wasEmpty)
                return;
            XmlSerializer strser = new XmlSerializer(typeof(string));
            reader.MoveToContent();
            // An empty KeyMap element has no end tag, so both the loop and the matching
            // ReadEndElement are skipped.
            bool mapWasEmpty = reader.IsEmptyElement;
            reader.ReadStartElement("KeyMap");
            while( !mapWasEmpty && reader.NodeType != XmlNodeType.EndElement )
            {
                reader.ReadStartElement("Name");
                string name = (string)strser.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("Bind");
                string command = (string)strser.Deserialize(reader);
                KeyBind bind = new KeyBind(name, null);
                bind.SetCommand(command);
                bind.IsLoaded = true;
                reader.ReadEndElement();

                this.KeyMap.Add(name, bind );

                // Skips whitespace so the loop test sees either the next Name element or the
                // KeyMap end tag.
                reader.MoveToContent();
            }
            if (!mapWasEmpty)
                reader.ReadEndElement();
            // The end of the wrapper element, so the caller goes on with what follows it.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes the layout that ReadXml reads back: each name and its bind's GetCommand text go
        /// in their own elements, and callbacks are not saved. The string serializer adds its own
        /// inner element around each value, which ReadXml's Deserialize call consumes.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer strser = new XmlSerializer(typeof(string));
            writer.WriteStartElement("KeyMap");
            foreach(KeyValuePair<string, KeyBind> kvp in this.KeyMap )
            {
                writer.WriteStartElement("Name");
                strser.Serialize(writer, kvp.Key);
                writer.WriteEndElement();

                writer.WriteStartElement("Bind");
                strser.Serialize(writer, kvp.Value.GetCommand());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }

}
