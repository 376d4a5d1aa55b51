/*
 * Exposes the tray's icons and menu images as static properties, and each access loads an embedded
 * resource of this assembly by name. A bitmap property such as ContextMenu_VocomV1 passes
 * "ContextMenu_VocomV1" to GetBitmap, which appends ".png", and GetStream then asks for
 * "TortaLin.Resources.ContextMenu_VocomV1.png". Icons go the same way with ".ico". Each returned
 * object is a fresh instance that belongs to its caller.
 */
namespace TortaLin {
    
    
    /// <summary>
    ///   A strongly-typed resource class for the program's icons and images. Each one is embedded
    ///   as a plain file named "TortaLin.Resources.&lt;name&gt;" (see TortaLin.csproj) and, like a
    ///   generated class, every call returns a new object.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class TortaLinResources {
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal TortaLinResources() {
        }
        
        /// <summary>
        /// GetManifestResourceStream yields null for a name with no embedded resource, and the
        /// Bitmap or Icon constructor given that null throws, so a missing file fails when the
        /// property is read.
        /// </summary>
        private static global::System.IO.Stream GetStream(string name) {
            return typeof(TortaLinResources).Assembly.GetManifestResourceStream("TortaLin.Resources." + name);
        }
        
        // GDI+ reads a bitmap's stream lazily, so the stream is left open for the bitmap's lifetime.
        private static global::System.Drawing.Bitmap GetBitmap(string name) {
            return new global::System.Drawing.Bitmap(GetStream(name + ".png"));
        }
        
        /// <summary>
        /// Unlike a bitmap, the icon's stream is disposed as soon as the Icon has been constructed
        /// from it.
        /// </summary>
        private static global::System.Drawing.Icon GetIcon(string name) {
            using (global::System.IO.Stream stream = GetStream(name + ".ico")) {
                return new global::System.Drawing.Icon(stream);
            }
        }
        
        /// <summary>
        /// Menu images for the three variants, each in a plain and a _Checked form.
        /// </summary>
        internal static global::System.Drawing.Bitmap ContextMenu_VocomV1 {
            get {
                return GetBitmap("ContextMenu_VocomV1");
            }
        }
        
        internal static global::System.Drawing.Bitmap ContextMenu_VocomV1_Checked {
            get {
                return GetBitmap("ContextMenu_VocomV1_Checked");
            }
        }
        
        internal static global::System.Drawing.Bitmap ContextMenu_VocomV2 {
            get {
                return GetBitmap("ContextMenu_VocomV2");
            }
        }
        
        internal static global::System.Drawing.Bitmap ContextMenu_VocomV2_Checked {
            get {
                return GetBitmap("ContextMenu_VocomV2_Checked");
            }
        }
        
        internal static global::System.Drawing.Bitmap ContextMenu_VocomV3 {
            get {
                return GetBitmap("ContextMenu_VocomV3");
            }
        }
        
        internal static global::System.Drawing.Bitmap ContextMenu_VocomV3_Checked {
            get {
                return GetBitmap("ContextMenu_VocomV3_Checked");
            }
        }
        
        /// <summary>
        /// The main tray icon and its Error, OK and Warning forms.
        /// </summary>
        internal static global::System.Drawing.Icon TortaLinMainIcon {
            get {
                return GetIcon("TortaLinMainIcon");
            }
        }
        
        internal static global::System.Drawing.Icon TortaLinMainIconError {
            get {
                return GetIcon("TortaLinMainIconError");
            }
        }
        
        internal static global::System.Drawing.Icon TortaLinMainIconOK {
            get {
                return GetIcon("TortaLinMainIconOK");
            }
        }
        
        internal static global::System.Drawing.Icon TortaLinMainIconWarning {
            get {
                return GetIcon("TortaLinMainIconWarning");
            }
        }
        
        /// <summary>
        /// Update images, one per variant.
        /// </summary>
        internal static global::System.Drawing.Bitmap VocomV1_Update {
            get {
                return GetBitmap("VocomV1_Update");
            }
        }
        
        internal static global::System.Drawing.Bitmap VocomV2_Update {
            get {
                return GetBitmap("VocomV2_Update");
            }
        }
        
        internal static global::System.Drawing.Bitmap VocomV3_Update {
            get {
                return GetBitmap("VocomV3_Update");
            }
        }
    }
}
