using System;
using System.Runtime.InteropServices;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
   /// <summary>
   /// A handler for progress messages from an MSI installation
   /// </summary>
   /// <param name="message">The contents of the message</param>
   public delegate void MsiInstallMessageEventHandler(string message);

   /// <summary>
   /// A handle for progress count messages from an MSI installation
   /// </summary>
   /// <param name="progress">The number of progress steps that have been taken</param>
   public delegate void MsiInstallProgressEventHandler(int progress);
}

namespace ValdeVik.WindowsInstaller
{
   /// <summary>
   /// Mirrors the Win32 FILETIME layout: a 64-bit count of 100-nanosecond intervals split into two
   /// unsigned 32-bit halves. The full value is ((ulong)HighDateTime &lt;&lt; 32) | LowDateTime.
   /// For example, High = 1 and Low = 0 gives 4,294,967,296 intervals, about 429.5 seconds.
   /// </summary>
   internal struct FILETIME
   {
      /// <summary>
      /// Field order is the native layout. A C# struct is laid out sequentially by default, so
      /// LowDateTime must stay first for interop.
      /// </summary>
      public uint LowDateTime;
      /// <summary>
      /// Compare or subtract times only after combining both halves; comparing LowDateTime alone
      /// gives wrong answers whenever HighDateTime differs.
      /// </summary>
      public uint HighDateTime;
   }

   /// <summary>
   /// Enumeration of advertisement options
   /// </summary>
   internal enum MsiAdvertismentOptions : uint
   {
      /// <summary>
      /// No options
      /// </summary>
      None = 0,

      /// <summary>
      /// Advertise a new instance
      /// </summary>
      Instance = 1
   }

   /// <summary>
   /// Enumeration of assembly types
   /// </summary>
   internal enum MsiAssemblyInfo : uint
   {
      /// <summary>
      /// .NET Assembly
      /// </summary>
      NetAssembly = 0,

      /// <summary>
      /// Win32 Assembly
      /// </summary>
      Win32Assembly = 1
   }

   /// <summary>
   /// The numeric values match the Windows Installer MSICOLINFO constants used with
   /// MsiViewGetColumnInfo, so the enum must not be renumbered.
   /// </summary>
   internal enum MsiColInfoType : int
   {
      /// <summary>
      /// Each field of the returned record receives a column name.
      /// </summary>
      Names = 0,
      /// <summary>
      /// Each field of the returned record receives a column type string.
      /// </summary>
      Types = 1
   }

   /// <summary>
   /// Enumeration of Install Conditions
   /// </summary>
   internal enum MsiCondition : int
   {
      /// <summary>
      /// Condition evaluates to false
      /// </summary>
      False = 0, //	Condition evaluates to false

      /// <summary>
      /// Condition evaluates to true
      /// </summary>
      True = 1, //	Condition evaluates to true

      /// <summary>
      /// No condition is present
      /// </summary>
      None = 2, // No condition is present

      /// <summary>
      /// The condition is not evaluatable
      /// </summary>
      Error = 3  //	The condition is not evaluatable
   }

   /// <summary>
   /// Enumeration of control attributes
   /// </summary>
   [Flags]
   internal enum MsiControlAttribute : int
   {
      /// <summary>
      /// The control is initially visible. If this bit is cleared, add msidbControlAttributesEnabled to create a disabled control. (For more information about removing a control from the user interface, see Controls That the UI Sequence Table Cannot Disable.
      /// </summary>
      Visible = 1,
      /// <summary>
      /// The control is initially enabled. Otherwise, the control is created as disabled.
      /// </summary>
      Enabled = 2,
      /// <summary>
      /// style for several types of controls but applies normally to EditText controls.
      /// </summary>
      Sunken = 4,
      /// <summary>
      /// Indirect is used for localization purposes with dialog title text. If the bit is not set, the title text begins with an ampersand to denote the accelerator character. If the indirect bit is set, the title text is a key to a localized string.
      /// </summary>
      Indirect = 8,
      /// <summary>
      /// An edit, maskable edit, or scrollable text control designated as an integer control. When Integer is specified, the control value is passed as binary data to the dialog integer routines. These routines pass 0 as the value of an empty control and temporary properties are created instead of standard properties.
      /// </summary>
      Integer = 16,
      /// <summary>
      /// Reversible read-only.
      /// </summary>
      RTLRO = 32,
      /// <summary>
      /// The user can input right-aligned text values. The attribute does not guarantee that the user can input only right-aligned text values. This attribute must be used with the LeftScroll attribute.
      /// </summary>
      RightAligned = 64,
      /// <summary>
      /// The user can input left-scrolled text values.
      /// </summary>
      LeftScroll = 128,
      /// <summary>
      /// Left-to-Right or Right-to-left.
      /// </summary>
      BiDi = RTLRO | RightAligned | LeftScroll,
      /// <summary>
      /// If the control has transparent background.
      /// </summary>
      Transparent = Visible << 16,
      /// <summary>
      /// If the control is to display ampersands instead of treating them as accelerator prefix characters.
      /// </summary>
      NoPrefix = Enabled << 16,
      /// <summary>
      /// This control does not wrap.
      /// </summary>
      NoWrap = Sunken << 16,
      /// <summary>
      /// To display the byte values of a 4-byte unsigned binary integer as a formatted text string.
      /// </summary>
      FormatSize = Indirect << 16,
      /// <summary>
      /// To display the byte values of a 4-byte unsigned binary integer as a formatted text string using the language of the user's machine.
      /// </summary>
      UsersLanguage = Integer << 16,
      /// <summary>
      /// This attribute is for compatibility with UINET. This feature is unsupported.
      /// </summary>
      MultiLine = 0x00001000,
      /// <summary>
      /// Designate the Password control; like Password in the Control table.
      /// </summary>
      PasswordInput = 0x00200000,
      /// <summary>
      /// Use cautiously - can cause some environments using readers with different DPIs to crash during installation. Use this bit to get the old visual style of Progress bar The Microsoft Windows XP style may not make the progress indicator visible on all machines.
      /// </summary>
      Progress95 = MultiLine,
      /// <summary>
      /// Floppy, Flash, and similar drives
      /// </summary>
      RemovableVolume = 0x00010000, // Floppy
      /// <summary>
      /// Local fixed drives
      /// </summary>
      FixedVolume = 0x00020000,  // fixed
      /// <summary>
      /// Network drives
      /// </summary>
      RemoteVolume = 0x00040000, // remote
      /// <summary>
      /// CDRom drives
      /// </summary>
      CDRomVolume = 0x00080000,
      /// <summary>
      /// RAMDisks
      /// </summary>
      RAMDiskVolume = 0x00100000,
      /// <summary>
      /// Floppy drives
      /// </summary>
      FloppyVolume = 0x00200000,
      /// <summary>
      /// Tells the control to display the amount of disk space that an installation change will require added to or freed from the disk driven letter.
      /// </summary>
      ShowRollbackCost = 0x00400000,
      /// <summary>
      /// The list in the Control table is sorted into alphabetical order. If this bit is cleared, the list is not sorted.
      /// </summary>
      Sorted = 0x00010000,
      /// <summary>
      /// The list is a drop-down list that permits entering a new value in addition to selecting from the displayed choices.
      /// </summary>
      ComboList = 0x00020000,
      /// <summary>
      /// The icon file (the name of which should appear in the icon table) contains multiple icons. This attribute is ignored except when the SubType field contains the msidbControlTypeIcon attribute.
      /// </summary>
      ImageHandle = 0x00010000,
      /// <summary>
      /// The control appears as a push button.
      /// </summary>
      PushLike = 0x0020000,
      /// <summary>
      /// The image is a bitmap. This attribute is ignored except when the SubType field contains the msidbControlTypeIcon attribute.
      /// </summary>
      Bitmap = 0x00040000,
      /// <summary>
      /// The image is an icon. This attribute is ignored except when the SubType field contains the msidbControlTypeBitmap attribute.
      /// </summary>
      Icon = 0x00080000,
      /// <summary>
      /// The size of the bitmap or icon is fixed. This attribute is ignored except when the SubType field contains the msidbControlTypeIcon or msidbControlTypeBitmap attribute.
      /// </summary>
      FixedSize = 0x00100000,
      /// <summary>
      /// The control image should be loaded at 16x16 for compliance with Windows shell recommendations. If the native image cannot be loaded at this size a smaller version will be used and stretched to fit.
      /// </summary>
      IconSize16 = 0x00200000,
      /// <summary>
      /// The control image should be loaded at 32x32 for compliance with Windows shell recommendations. If the native image cannot be loaded at this size a smaller version will be used and stretched to fit.
      /// </summary>
      IconSize32 = 0x00400000,
      /// <summary>
      /// The control image should be loaded at 48x48 for compliance with Windows shell recommendations. If the native image cannot be loaded at this size a smaller version will be used and stretched to fit.
      /// </summary>
      IconSize48 = 0x00600000,
      /// <summary>
      /// The control should have a border.
      /// </summary>
      HasBorder = 0x01000000
   }

   /// <summary>
   /// The values match the Windows Installer MSICOSTTREE constants used when asking for a feature's
   /// cost. The numbers are the native ones, so do not renumber them.
   /// </summary>
   internal enum MsiCostTree : int
   {
      /// <summary>
      /// Cost of the named feature alone.
      /// </summary>
      SelfOnly = 0,
      /// <summary>
      /// Cost of the feature plus its child features.
      /// </summary>
      Children = 1,
      /// <summary>
      /// Cost of the feature plus its parent features.
      /// </summary>
      Parents = 2,
      Reserved = 3
   }

   /// <summary>
   /// Enumeration of Custom Action types
   /// </summary>
   internal enum MsiCustomActionType : int
   {
      /// <summary>
      /// Target = entry point name
      /// </summary>
      Dll = 0x00000001,

      /// <summary>
      /// Target = command line args
      /// </summary>
      Exe = 0x00000002,

      /// <summary>
      /// Target = text string to be formatted and set into property
      /// </summary>
      TextData = 0x00000003,

      /// <summary>
      /// Target = entry point name, null if none to call
      /// </summary>
      JScript = 0x00000005,

      /// <summary>
      /// Target = entry point name, null if none to call
      /// </summary>
      VBScript = 0x00000006,

      /// <summary>
      /// Target = property list for nested engine initialization
      /// </summary>
      Install = 0x00000007,

      /// <summary>
      /// Source = File Key in File table
      /// </summary>
      BinaryData = 0x00000000,

      /// <summary>
      /// Source = File Path
      /// </summary>
      SourceFile = 0x00000010,

      /// <summary>
      /// Source = Directory
      /// </summary>
      Directory = 0x00000020,

      /// <summary>
      /// Source = Property name
      /// </summary>
      Property = 0x00000030,

      /// <summary>
      /// ignore action return status, continue running
      /// </summary>
      Continue = 0x00000040,

      /// <summary>
      /// run asynchronously
      /// </summary>
      Async = 0x00000080,

      /// <summary>
      /// first sequence bit, 
      /// </summary>
      FirstSequence = 0x00000100,

      /// <summary>
      /// OncePerProcess bit, 
      /// </summary>
      OncePerProcess = 0x00000200,

      /// <summary>
      /// ClientRepeat bit, 
      /// </summary>
      ClientRepeat = 0x00000300,

      /// <summary>
      /// InScript bit, 
      /// </summary>
      InScript = 0x00000400,

      /// <summary>
      /// Run on rollback only
      /// </summary>
      Rollback = 0x00000100,

      /// <summary>
      /// Run on commit only
      /// </summary>
      Commit = 0x00000200,

      /// <summary>
      /// ignore impersonation flag for server actions  - ALLWAYS RUNS IN SYSTEM CONTEXT
      /// </summary>
      NoImpersonate = 0x00000800,

      /// <summary>
      /// Windows Installer 2.0: impersonate the user for per-machine installs on Terminal Server
      /// </summary>
      TSAware = 0x00004000,

      /// <summary>
      /// Windows Installer 3.0: JScript action specified is 64-bit, VBScript 32-bit (only applicable on 64-bit systems)
      /// </summary>
      Type64BitScript = 0x00001000,

      /// <summary>
      /// Windows Installer 2.0: the target is not written to the log
      /// </summary>
      HideTarget = 0x00002000
   }

   /// <summary>
   /// The values are the Windows Installer open modes for MsiOpenDatabase, which receives the mode
   /// as a pointer-sized number in place of a path string. They must keep these exact values.
   /// </summary>
   internal enum MsiDbPersistMode : int
   {
      /// <summary>
      /// Opens for reading only; no changes can be committed.
      /// </summary>
      ReadOnly = 0,
      /// <summary>
      /// Opens for read and write, with changes held until committed; closing without a commit
      /// discards them.
      /// </summary>
      Transact = 1,
      /// <summary>
      /// Opens for read and write without a transaction; writes go straight to the database.
      /// </summary>
      Direct = 2,
      /// <summary>
      /// Creates a new database, opened in transacted mode.
      /// </summary>
      Create = 3,
      /// <summary>
      /// Creates a new database, opened in direct mode.
      /// </summary>
      CreateDirect = 4,
      PatchFile = 32 / sizeof(char)
   }

   /// <summary>
   /// Enumeration of database states
   /// </summary>
   internal enum MsiDbState : int
   {
      /// <summary>
      /// Error
      /// </summary>
      Error = -1,

      /// <summary>
      /// Database is read only
      /// </summary>
      Read = 0,

      /// <summary>
      /// database is writeable
      /// </summary>
      Write = 1
   }

   /// <summary>
   /// Enumeration of dialog styles
   /// </summary>
   [Flags]
   internal enum MsiDialogStyle : int
   {
      /// <summary>
      /// The dialog box is initially visible. If this bit is not set, the box is created invisible.
      /// </summary>
      Visible = 0x00000001, //	Dialog box is visible
      /// <summary>
      /// The dialog box is modal. Dialog box procedures must enable the recipient controls and disable the parent window.
      /// </summary>
      Modal = 0x00000002, //	Dialog box is modal
      /// <summary>
      /// The dialog box has a minimize box.
      /// </summary>
      Minimize = 0x00000004, //	Dialog box has minimize box
      /// <summary>
      /// The dialog box is a system-modal dialog box.
      /// </summary>
      SysModal = 0x00000008, //	Dialog box is system modal
      /// <summary>
      /// The dialog box will remain on the screen even after the dialog procedure returns. The controls must disable the parent window.
      /// </summary>
      KeepModeless = 0x00000010, //	dialog box will remain on screen
      /// <summary>
      /// The dialog box tracks the disk space information computed by the Windows Installer. For example, this would be turned on for a dialog that lets the user change the location to install the application; this would not be turned on when the progress bar is displayed during installation.
      /// </summary>
      TrackDiskSpace = 0x00000020, //	Track disk space
      /// <summary>
      /// The dialog box uses a custom palette.
      /// </summary>
      UseCustomPalette = 0x00000040, //	Custom palette
      /// <summary>
      /// Reversible read-only; native fonts are left-to-right (default). For support of right-to-left text, all font-type dialogs must come in pairs. Every dialog that sets msidbDialogAttributesRTLRO should have a corresponding "mirrored" dialog that sets msidbDialogAttributesRightAligned. At run time, the user interface requests the right-to-left version of each dialog during a right-to-left Windows Installer session.
      /// </summary>
      RTLRO = 0x00000080,
      /// <summary>
      /// The user can input right-aligned text values. These are left-to-right, right-aligned fields; RightAligned should be set for the "mirrored" dialog.
      /// </summary>
      RightAligned = 0x00000100, //	right aligned
      /// <summary>
      /// The user can input left-scrolled text values. These are left-to-right, right-aligned fields; LeftScroll should be set for the "mirrored" dialog.
      /// </summary>
      LeftScroll = 0x00000200, //	left scroll
      /// <summary>
      /// Left to Right or Right to Left
      /// </summary>
      BiDi = RTLRO | RightAligned | LeftScroll,
      /// <summary>
      /// The dialog box is an error dialog.
      /// </summary>
      Error = 0x00010000
   }
}
