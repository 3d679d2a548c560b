/*
 * Runs a small line-based script language. Parse splits text into lines of tokens, and the first
 * token of each non-comment line is tried in order against this instance's built-in keywords,
 * then, while the current block is running, against host keywords in a shared static table, and
 * finally, for a dotted name with arguments, as a variable assignment. Variables live in a
 * case-insensitive tree of TTSetting nodes under the static sGlobals. Set creates these nodes on
 * demand from dotted paths, and ReadSettings can copy them into an object's properties or fields
 * by reflection. Control flow is tracked on a fixed-size stack of frames, each pairing a block
 * kind with a processing state, so if/else/endif, func/endfunc recording and call/return decide
 * which lines take effect. Initialise must run before any static access or parsing, because it
 * allocates the shared keyword table and the global tree.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using ZalsaLix;
using System.Reflection;
using System.Linq;

using Tuna;

// As part of the TT framework this script runs in embedded in the host program. The host program registers
// it's own user defined keywords which this script then executes on encountering them. Variables are untyped and stored in TTSettting

public class TTScript
{
	// ---------------------------------------
	// constants / types
	// ---------------------------------------

	const int CallStackDepthMax = 8;
	/// <summary>
	/// Kind of block a stack frame belongs to: top-level text, a function definition or call, or an
	/// if block. endfunc, endif and return check it to find their matching frame.
	/// </summary>
	private enum BlockTypes
	{
		BlockMain,
		BlockFunction,
		BlockIf
	}
	/// <summary>
	/// Processing state of a frame. Run executes lines. Test marks an if chain whose condition has
	/// not matched yet, so a later else or else if may still run. Skip ignores lines until the
	/// block closes. Add records lines into the function being defined. AddFunction is set by func
	/// only until ProcessInternalKeyword creates the body list and switches the frame to Add.
	/// </summary>
	private enum ProcessingTypes
	{
		Run,
		Test,
		Skip,
		Add,
		AddFunction
	}
	/// <summary>
	/// Handler for a keyword. It receives the line's tokens after the keyword, with quotes removed,
	/// any = token dropped and any trailing // comment cut off.
	/// </summary>
	public delegate void KeywordDelegate( string[] parameters );
	/// <summary>
	/// Fallback used by ReadSettings for property types that ReadProperty does not handle. It
	/// returns true when it assigned the value and false to have an error logged.
	/// </summary>
	public delegate bool ReadPropertyDelegate( object o, PropertyInfo property, TTSetting setting );
	/// <summary>
	/// One frame of the block stack. Parse places a BlockMain frame in the Run state at index 0 for
	/// top-level text.
	/// </summary>
	struct CallStack
	{
		public BlockTypes blockType;
		public ProcessingTypes processingType;
	};

	// ---------------------------------------
	// public members
	// ---------------------------------------

	public static TTSetting				sGlobals;
	/// <summary>
	/// Node under which the script's Set and Add keywords create variables, chosen by SetRoot. When
	/// it is null, the static Set falls back to sGlobals.
	/// </summary>
	public static TTSetting				sRoot;

	// ---------------------------------------
	// private members
	// ---------------------------------------

	static Dictionary< string, KeywordDelegate > sKeywordDelegates;
	/// <summary>
	/// Built-in keywords of this instance, matched case-insensitively. They are tried before host
	/// keywords and are invoked even when the current block is not running, so each callback checks
	/// the state it needs.
	/// </summary>
	Dictionary< string, KeywordDelegate > 	mInternalKeywordDelegates = new Dictionary< string, KeywordDelegate >(StringComparer.OrdinalIgnoreCase);
	/// <summary>
	/// Recorded function bodies by name, case-insensitive. Each entry holds the token lists of the
	/// body's lines in order, which Call replays. Redefining a name clears and refills the existing
	/// list.
	/// </summary>
	Dictionary< string, List<CaptureCollection> >	mFunctionBlocks = new Dictionary<string, List<CaptureCollection>>(StringComparer.OrdinalIgnoreCase);
	/// <summary>
	/// Index of the current frame in mCallStack; 0 is the outermost block.
	/// </summary>
	private int 							mCallStackDepth;
	/// <summary>
	/// Fixed array of CallStackDepthMax frames that nothing grows. Nested if blocks and subroutine
	/// calls together must keep the depth below 8.
	/// </summary>
	private CallStack[]						mCallStack = new CallStack[CallStackDepthMax];
	/// <summary>
	/// List that lines are appended to while a func body is being recorded. It is set when func is
	/// processed and reset to null by endfunc.
	/// </summary>
	private List<CaptureCollection>			mFunctionCache;
	/// <summary>
	/// Path of the top-level file, used as the prefix of error messages. Included files leave it
	/// unchanged.
	/// </summary>
	private string							mFilename;

	// ---------------------------------------

	private bool IsRunning
	{
		// Check if the current script body is executing (if statements may be false)
		get { return mCallStack[mCallStackDepth].processingType == ProcessingTypes.Run; }
	}
	private bool IsAdding
	{
		// Check if the current body is adding commands (while inside functions for instance)
		get { return mCallStack[mCallStackDepth].processingType == ProcessingTypes.Add; }
	}

	// ---------------------------------------
	// public funcs
	// ---------------------------------------

	public TTScript()
	{
		// Lookup is by name, so registration order does not matter. Dictionary.Add throws if the
		// same keyword is registered twice on one instance.
		AddInternalKeywordDelegate( "Delete", 	new KeywordDelegate( DeleteCB ) );
		AddInternalKeywordDelegate( "Log", 		new KeywordDelegate( LogCB ) );
		AddInternalKeywordDelegate( "Export", 	new KeywordDelegate( ExportCB ) );
		AddInternalKeywordDelegate( "Include", 	new KeywordDelegate( IncludeCB ) );
		AddInternalKeywordDelegate( "SetRoot", 	new KeywordDelegate( SetRootCB ) );
		AddInternalKeywordDelegate( "Set", 		new KeywordDelegate( SetCB ) );
		AddInternalKeywordDelegate( "Add", 		new KeywordDelegate( AddCB ) );
		AddInternalKeywordDelegate( "func", 	new KeywordDelegate( FunctionCB ) );
		AddInternalKeywordDelegate( "endfunc", 	new KeywordDelegate( EndFunctionCB ) );
		AddInternalKeywordDelegate( "call", 	new KeywordDelegate( CallCB ) );
		AddInternalKeywordDelegate( "return", 	new KeywordDelegate( ReturnCB ) );
		AddInternalKeywordDelegate( "if", 		new KeywordDelegate( IfCB ) );
		AddInternalKeywordDelegate( "else", 	new KeywordDelegate( ElseCB ) );
		AddInternalKeywordDelegate( "endif", 	new KeywordDelegate( EndIfCB ) );
	}

	// ---------------------------------------

	// allocates reset var space
	public static void Initialise()
	{
		// Each table is created only when missing, so calling this again keeps registered host
		// keywords and existing variables. It must run before Get, Set, AddKeywordDelegate or
		// Parse, which all use these statics.
		if ( sKeywordDelegates == null )
		{
			sKeywordDelegates = new Dictionary< string, KeywordDelegate >(StringComparer.OrdinalIgnoreCase);
		}
		if ( sGlobals == null )
		{
			sGlobals 					= new TTSetting( "0" );
			sGlobals.mLocalSettings 	= new Dictionary<string, TTSetting>(StringComparer.OrdinalIgnoreCase );
		}
	}

	// ---------------------------------------

	public static TTSetting Get( string name )
	{
		// These static accessors forward to the matching method on sGlobals, so names are resolved
		// from the global tree rather than from sRoot.
		return sGlobals.Get( name );
	}

	// ---------------------------------------

	public static TTSetting GetDefault( string name, string parameter = "" )
	{
		return sGlobals.GetDefault( name, parameter );
	}

	// ---------------------------------------

	public static bool GetFast( string name, out TTSetting setting )
	{
		return sGlobals.GetFast( name, out setting );
	}

	// ---------------------------------------

	public static bool Exists( string name )
	{
		return sGlobals.Exists( name );
	}

	// ---------------------------------------

	public static bool GetIfExists( string name, out TTSetting setting )
	{
		return sGlobals.GetIfExists( name, out setting );
	}

	// ---------------------------------------

	public static TTSetting Set( string name, string parameter = "0" )
	{
		// Each typed overload converts its value to text and goes through the path-creating Set
		// below, starting from sGlobals.
		return Set( name, new string[] { parameter }, null );
	}
	public static TTSetting Set( string name, float value )
	{
		return Set( name, new string[] { value.ToString() }, null );
	}
	public static TTSetting Set( string name, int value )
	{
		return Set( name, new string[] { value.ToString() }, null );
	}
	public static TTSetting Set( string name, bool value )
	{
		// bool.ToString writes True or False, which bool.Parse in ReadField accepts back.
		return Set( name, new string[] { value.ToString() }, null );
	}
	/// <summary>
	/// Vector values are stored as one string per component, e.g. (1.5, 2) becomes {"1.5", "2"}.
	/// Because the array has more than one entry, Set stores it as an array.
	/// </summary>
	public static TTSetting Set( string name, Vector2 value )
	{
		return Set( name, new string[] { value.x.ToString(), value.y.ToString() }, null );
	}
	public static TTSetting Set( string name, Vector3 value )
	{
		return Set( name, new string[] { value.x.ToString(), value.y.ToString(), value.z.ToString() }, null );
	}
	/// <summary>
	/// Creates or updates the path under the given node instead of sGlobals, with an empty string
	/// as its data.
	/// </summary>
	public static TTSetting Set( string name, TTSetting setting )
	{
		return Set( name, new string[] { "" }, setting );
	}
	public static TTSetting Set( string name, string parameter, TTSetting setting )
	{
		return Set( name, new string[] { parameter }, setting );
	}
	/// <summary>
	/// Walks the dotted path one segment at a time from the given node (sGlobals when null). It
	/// creates any missing node with data "0", and a child dictionary where none exists, then
	/// stores the parameters on the last node and returns it. A single parameter is stored as a
	/// plain value, several as an array.
	/// </summary>
	public static TTSetting Set( string name, string[] parameters, TTSetting setting = null )
	{
		if ( setting == null )
		{
			setting	= sGlobals;
		}

		// create any settings down the tree to the final setting

		string										settingName;
		Dictionary<string, TTSetting>				dictionary;
		// Each match is one path segment plus its trailing dots, e.g. "player.pos.x" yields
		// "player", "pos" and "x", so after the loop setting is the x node.
		foreach( Match pathItem in Regex.Matches( name, @"([\w\d_\-]+)\.*", RegexOptions.Compiled ) ) 
		{ 
			settingName		= pathItem.Groups[1].ToString();

			dictionary		= setting.mLocalSettings;
			if ( dictionary == null )
			{
				setting.mLocalSettings	= new Dictionary<string, TTSetting>(StringComparer.OrdinalIgnoreCase );
				dictionary				= setting.mLocalSettings;

				// A node with no children cannot hold this segment yet, so a new child is always
				// created below.
				setting					= null;
			}
			else
			if ( dictionary.TryGetValue( settingName, out setting ) == false )
			{
				setting	= null;
			}

			if ( setting == null )
			{
				setting					= new TTSetting("0");
				// The new node is linked into its parent before the loop moves on, so the next
				// segment is looked up inside it.
				dictionary[ settingName ]	= setting;
			}
		}
		
		if ( parameters.Length == 1 )
		{
			setting.SetData( parameters[0] );
		}
		else
		{
			setting.SetData( parameters );
		}

		return setting;
	}

	// ---------------------------------------

	public static void Delete( string name, TTSetting setting = null )
	{
		// Follows the dotted path as far as it exists and removes the last segment reached from
		// its parent's dictionary. If a segment is missing, the walk stops there and Remove on
		// that absent key leaves the tree as it was. Only a node with no child dictionary reports
		// an error.
		string 										settingName = "";
		Dictionary<string, TTSetting>				dictionary = null;

		if ( setting == null )
		{
			setting	= sGlobals;
		}
		foreach( Match pathItem in Regex.Matches( name, @"([\w\d_\-]+)\.*", RegexOptions.Compiled ) ) 
		{ 
			settingName		= pathItem.Groups[1].ToString();

			dictionary		= setting.mLocalSettings;
			if ( dictionary == null )
			{
				break;
			}
			dictionary.TryGetValue( settingName, out setting );

			if ( setting == null )
			{
				break;
			}
		}
		if ( dictionary == null )
		{
			TTDebug.Error( "Delete: Setting not found: " + name );
			return;
		}
				
		dictionary.Remove( settingName );
	}

	// ---------------------------------------

	public static void SetRoot( string rootName )
	{
		// Looks the name up in the global tree and creates it with data "0" if it is absent;
		// either way sRoot ends up pointing at that node.
		if ( GetIfExists( rootName, out sRoot ) == false )
		{
			sRoot	= Set( rootName, "0" );
		}
	}

	public static void SetRoot( TTSetting setting, string rootName )
	{
		// Same as above but relative to the given node; a missing root is created under that node
		// with empty data.
		if ( setting.GetIfExists( rootName, out sRoot ) == false )
		{
			sRoot	= Set( rootName, setting );
		}
	}

	// ---------------------------------------

	public static void ReadSettings( Object o, TTSetting root, ReadPropertyDelegate readPropertyDelegate = null )
	{
		// Copies every child of root onto the same-named public member of o, trying a property
		// first. When GetProperty finds none, ReadProperty throws on the null property. The
		// catch's own use of property.PropertyType then throws again, which lands in the outer
		// catch and moves on to a field of that name. Fields follow the same pattern, ending in
		// the not-found error.
		Type tObject = o.GetType();

		try
		{
			string name;
			TTSetting setting;

			foreach( var setItem in root.Settings )
			{
				name		= setItem.Key;
				setting		= setItem.Value;

				try
				{
					PropertyInfo property	= tObject.GetProperty( name );
					try
					{
						if ( ReadProperty( o, property, setting ) == false )
						{
							// The host delegate is asked only when the built-in conversions do not
							// cover the type; fields have no such fallback.
							if ( readPropertyDelegate == null || readPropertyDelegate.Invoke( o, property, setting ) == false )
							{
								TTDebug.Error( "ReadSettings Property type not recognised: " + tObject + "." + name + " (" + property.PropertyType + ")" );
							}
						}
					}
					catch( Exception )
					{
						TTDebug.Error( "ReadSettings Property incorrect type in setting: " + tObject + "." + name + " (" + property.PropertyType + ")" );
					}
				}
				catch( Exception )
				{
					try
					{
						FieldInfo field			= tObject.GetField( name );
						try
						{
							if ( ReadField( o, field, setting ) == false )
							{
								TTDebug.Error( "ReadSettings Variable type not recognised: " + tObject + "." + name + " (" + field.FieldType + ")" );
							}
						}
						catch( Exception )
						{
							TTDebug.Error( "ReadSettings Variable incorrect type in setting: " + tObject + "." + name + " (" + field.FieldType + ")"  );
						}
					}
					catch( Exception )
					{
						TTDebug.Error( "ReadSettings Variable not found: " + tObject + "." + name );
					}
				}
			}
		}
		catch( Exception )
		{
		}
	}
	// ---------------------------------------
	
	public static bool ReadField( Object o, FieldInfo field, TTSetting setting )
	{
		// Converts the setting according to the field's exact type and assigns it. It returns
		// false for any other type so the caller can report it. Enum.Parse and bool.Parse throw on
		// text they cannot parse, which ReadSettings logs as an incorrect type.
		if ( field.FieldType.IsEnum == true )
		{
			field.SetValue( o, Enum.Parse( field.FieldType, setting.String ) );
		}
		else
		if ( field.FieldType == typeof( int ) )
		{
			field.SetValue( o, setting.Integer );
		}
		else
		if ( field.FieldType == typeof( float ) )
		{
			field.SetValue( o, setting.Real );
		}
		else
		if ( field.FieldType == typeof( string ) )
		{
			field.SetValue( o, setting.String );
		}
		else
		if ( field.FieldType == typeof( bool ) )
		{
			// bool.Parse accepts true or false in any letter case.
			field.SetValue( o, bool.Parse( setting.String ) );
		}
		else
		if ( field.FieldType == typeof( Vector2 ) )
        {
			field.SetValue( o, new Vector2( setting.Reals[0], setting.Reals[1] ) );
		}
		else
		if ( field.FieldType == typeof( Vector3 ) )
		{
			field.SetValue( o, new Vector3( setting.Reals[0], setting.Reals[1], setting.Reals[2] ) );
		}
		else
		if ( field.FieldType == typeof( Vector4 ) )
		{
			field.SetValue( o, new Vector4( setting.Reals[0], setting.Reals[1], setting.Reals[2], setting.Reals[3] ) );
		}
		else
		if ( field.FieldType == typeof( Color ) )
		{
			// Components are read on a 0-255 scale and divided by 255, e.g. "255 128 0" gives (1,
			// 0.502, 0, 1), with alpha defaulting to 1 when only three values are given.
			field.SetValue( o, new Color( setting.Reals[0]/255.0f, setting.Reals[1]/255.0f, setting.Reals[2]/255.0f, setting.Reals.Length == 3 ? 1.0f : setting.Reals[3]/255.0f ) );
		}
		else
		if ( field.FieldType == typeof( ColourDef ) )
		{
			field.SetValue( o, ColourDef.ReadSetting( setting ) );
		}
		else
		{
			return false;
		}
		return true;
	}

	// ---------------------------------------

	public static bool ReadProperty( Object o, PropertyInfo property, TTSetting setting )
	{
		// Same conversions as ReadField, applied through the property setter. The null argument is
		// the index list for a non-indexed property.
		if ( property.PropertyType.IsEnum == true )
		{
			property.SetValue( o, Enum.Parse( property.PropertyType, setting.String ), null );
		}
		else
		if ( property.PropertyType == typeof( int ) )
		{
			property.SetValue( o, setting.Integer, null );
		}
		else
		if ( property.PropertyType == typeof( float ) )
		{
			property.SetValue( o, setting.Real, null );
		}
		else
		if ( property.PropertyType == typeof( string ) )
		{
			property.SetValue( o, setting.String, null );
		}
		else
		if ( property.PropertyType == typeof( bool ) )
		{
			property.SetValue( o, bool.Parse( setting.String ), null );
		}
		else
		if ( property.PropertyType == typeof( Vector2 ) )
		{
			property.SetValue( o, new Vector2( setting.Reals[0], setting.Reals[1] ), null );
		}
		else
		if ( property.PropertyType == typeof( Vector3 ) )
		{
			property.SetValue( o, new Vector3( setting.Reals[0], setting.Reals[1], setting.Reals[2] ), null );
		}
		else
		if ( property.PropertyType == typeof( Vector4 )	)
		{
			property.SetValue( o, new Vector4( setting.Reals[0], setting.Reals[1], setting.Reals[2], setting.Reals[3] ), null );
		}
		else
		if ( property.PropertyType == typeof( Color ) )
		{
			property.SetValue( o, new Color( setting.Reals[0]/255.0f, setting.Reals[1]/255.0f, setting.Reals[2]/255.0f, setting.Reals.Length == 3 ? 1.0f : setting.Reals[3]/255.0f ), null );
		}
		else
		if ( property.PropertyType == typeof( ColourDef ) )
		{
			property.SetValue( o, ColourDef.ReadSetting( setting ), null );
		}
		else
		{
			return false;
		}
		return true;
	}

	// ---------------------------------------

	public static bool ReadField( Object o, FieldInfo field, string value )
	{
		// Wraps a raw string in a temporary TTSetting so a single value goes through the same
		// conversions.
		TTSetting setting		= new TTSetting( value );

		return ReadField( o, field, setting );
	}

	// ---------------------------------------

	public static bool ReadProperty( Object o, PropertyInfo property, string value )
	{
		TTSetting setting		= new TTSetting( value );

		return ReadProperty( o, property, setting );
	}

	// ---------------------------------------

	public static void AddKeywordDelegate( string keyword, KeywordDelegate handler )
	{
		// Host keywords are shared by every instance and matched case-insensitively. A second
		// registration of a keyword is logged and ignored, keeping the first handler. A built-in
		// keyword of the same name takes precedence, because Parse tries built-in keywords first.
		if ( sKeywordDelegates.ContainsKey( keyword ) == false )
		{
			sKeywordDelegates.Add( keyword, handler );
		}
		else
		{
			TTDebug.Error( "AddKeywordDelegate: Keyword already exists: " + keyword );		
		}
	}

	// ---------------------------------------

	public static void RemoveKeywordDelegate( string keyword )
	{
		if ( sKeywordDelegates.ContainsKey( keyword ) == true )
		{
			sKeywordDelegates.Remove( keyword );
		}
	}

	// ---------------------------------------

	public void AddInternalKeywordDelegate( string command, KeywordDelegate handler )
	{
		// Unlike the host table, this throws on a duplicate name.
		mInternalKeywordDelegates.Add( command, handler );
	}

	// ---------------------------------------

	public static void Log()
	{
		sGlobals.Log( "", 0 );
	}

	// ---------------------------------------

	public static void Export( StringWriter writer = null )
	{
		sGlobals.Export( writer, "" );
	}

	// ---------------------------------------

	public string Load( string path, bool includedFile = false )
	{
		// A top-level load records the path for error messages; an included load keeps the
		// includer's name.
		if ( includedFile == false )
		{
			mFilename		= path;
		}

		string fileText = "";
		try
		{
			using ( StreamReader stream = new StreamReader( path ) )
			{
				TTDebug.StartProfile( 1 );
				fileText = stream.ReadToEnd();
				stream.Close();
			}	
		}
		catch( Exception e )
		{
			// A file that cannot be read is reported and not parsed, and the returned text is
			// empty.
			TTDebug.Error( "Load: Failed to load " + path + " " + e.Message );
			return fileText;
		}

		// The includedFile flag is passed on so Parse keeps the current block stack, letting the
		// included text continue within the current block.
		Parse( fileText, false, includedFile );

		return fileText;
	}

	// ---------------------------------------

	public void Parse( string text, bool echo = false, bool includedFile = false )
	{
		if ( echo == true )
		{
			TTDebug.LogLine( "> " + text );
		}

		if ( includedFile == false )
		{
			// Top-level text always starts from a fresh BlockMain frame in the Run state,
			// discarding any blocks left open by earlier text.
			mCallStackDepth	= 0;
			mCallStack[mCallStackDepth].blockType 		= BlockTypes.BlockMain;
			mCallStack[mCallStackDepth].processingType 	= ProcessingTypes.Run;
		}

		// extract commands & values
		// // comment
		// command parameter parameter = parameter
		// command is first captured value in the ( ) block
		// parameters in subsequent captured values in the ( ) block
	
		foreach( Match match in Regex.Matches( text, @"^([ \t\,\:]*((?("")""[\S ]*?""|[\w\d_\-\./\!\>\<\=\@]+)))+", RegexOptions.Compiled|RegexOptions.Multiline) ) 
		{ 
			if ( TTDebug.EchoScript == true ) 
			{
				TTDebug.LogLine( "> " + match.Value ); 
			} 
			// The pattern matches one line from its start. Tokens are separated by spaces, tabs,
			// commas or colons, and each token is either a double-quoted string or a run of word
			// characters and . / ! > < = @ -. Group 2 collects every token, e.g. Set a.b = "hi
			// there" gives Set, a.b, =, "hi there". A line starting with any other character
			// produces no match.
			CaptureCollection c = match.Groups[2].Captures;

			Parse( c );
		}
	}

	// ---------------------------------------

	public bool Call( string func, bool isSubroutine = false )
	{
		// Replays a recorded function line by line through the same dispatch as parsed text. As a
		// subroutine, it pushes a frame above the caller's and pops it afterwards, so a return
		// inside marks only frames from the function's own frame upward. Called from the host, it
		// instead resets the stack to a single function frame at index 0 and leaves it there.
		List<CaptureCollection>	capturesList;
		if ( mFunctionBlocks.TryGetValue( func, out capturesList ) == true )
		{
			if ( isSubroutine == true )
			{
				mCallStackDepth++;
			}
			else
			{
				mCallStackDepth = 0;
			}
			mCallStack[mCallStackDepth].blockType 		= BlockTypes.BlockFunction;
			mCallStack[mCallStackDepth].processingType 	= ProcessingTypes.Run;

			foreach( CaptureCollection captures in capturesList )
			{
				Parse( captures );
			}

			if ( isSubroutine == true )
			{
				mCallStackDepth--;
			}

			return true;
		}
		TTDebug.Error( mFilename + ":Function not found: " + func );

		return false;
	}

	// ---------------------------------------

	public bool FuncExists( string func )
	{
		return mFunctionBlocks.ContainsKey( func );
	}

	// ---------------------------------------
	// private funcs
	// ---------------------------------------

	void Parse( CaptureCollection captures )
	{
		// Turns one line's tokens into a keyword and parameters, then dispatches them. parameters
		// is sized for every token after the first and shrunk when an = or a trailing comment is
		// dropped. E.g. a.b = 5 gives tokens a.b, =, 5. At the = the array shrinks to one slot and
		// numParameters drops back, so 5 lands in slot 0, leaving keyword a.b with parameters {5}.
		string 				keyword = "";
		string[]			parameters = new string[ captures.Count - 1 ];
				
		int					numParameters = 0;

		bool				isComment = false;

		foreach( Capture c in captures )
		{
			// A line whose first token starts with // is a whole-line comment and does nothing.
			if ( numParameters == 0 && c.Value.StartsWith( "//" ) == true )
			{
				isComment = true;
				break;
			}
			// Quotes are stripped from the value, but the // and = checks below look at the raw
			// token, so a quoted "=" stays a parameter.
			string value			= Regex.Replace( c.Value, "\"", "", RegexOptions.Compiled );		
			if ( numParameters == 0 ) 
			{	
				keyword				= value;
			}
			else
			{
				if ( c.Value.StartsWith( "//" ) == true )
				{
					// A // token ends the line and only the parameters gathered so far are kept,
					// e.g. Log x // note keeps {x}.
					string[] nParameters		= new string[ numParameters - 1 ];
					for ( int i = 0; i < numParameters - 1; i++ )
					{
						nParameters[i]		= parameters[i];
					}
					parameters			= nParameters;
					break;
				}
				else
				if ( c.Value == "=" )
				{
					// assignment so just remove from parameters
					string[] nParameters		= new string[ parameters.Length - 1 ];
					for ( int i = 0; i < numParameters - 1; i++ )
					{
						nParameters[i]		= parameters[i];
					}
					parameters			= nParameters;
					numParameters--;
				}
				else
				{
					parameters[numParameters-1] 	= value;	
				}
			}
			
			numParameters++;
		}
		
		if ( isComment == false )
		{
			// Normally any failure is caught and logged together with the whole line. With
			// ThrowAllExceptions set, the same dispatch runs unguarded and the exception reaches
			// the caller.
			if ( TTDebug.ThrowAllExceptions == false )
			{
				try
				{
					// Built-in keywords are tried in every state so block bookkeeping and function
					// recording happen even on skipped lines. Host keywords and dotted assignments
					// run only while the current frame is in Run. A dotted keyword with at least
					// one parameter, such as a.b 5, is assigned into the global tree, not under
					// sRoot.
					if ( ProcessInternalKeyword( keyword, parameters,  captures ) == false )
					{
						if ( mCallStack[mCallStackDepth].processingType == ProcessingTypes.Run )
						{
							if ( ProcessKeyword( keyword, parameters ) == false )
							{
								if ( (parameters.Length >= 1) && (keyword.Contains( "." ) == true) )
								{
									Set( keyword, parameters );
								}
								else
								{
									// Only a line in the Run state that matches no keyword and is
									// not a dotted assignment raises this; in other states such
									// lines are ignored.
									throw new Exception( "Unknown command" );
								}
							}
						}
					}
				}
				catch( Exception e )
				{
					StringBuilder line = new StringBuilder( "\"" );
					foreach( Capture c in captures )
					{
						line.Append( c.Value );
						line.Append( " " );
					}
					line.Append( "\" - " );
					line.Append( e.Message );
					TTDebug.Error( line.ToString() );	
				}
			}
			else
			{
				if ( ProcessInternalKeyword( keyword, parameters, captures ) == false )
				{
					if ( mCallStack[mCallStackDepth].processingType == ProcessingTypes.Run )
					{
						if ( ProcessKeyword( keyword, parameters ) == false )
						{
							if ( (parameters.Length >= 1) && (keyword.Contains( "." ) == true) )
							{
								Set( keyword, parameters );
							}
							else
							{
								throw new Exception( "Unknown command: " + keyword );
							}
						}
					}
				}
			}
		}
	}

	// ---------------------------------------

	public bool ProcessInternalKeyword( string keyword, string[] parameters, CaptureCollection captures )
	{
		// Runs the built-in handler, then uses the frame state the handler left to decide on
		// recording. After func the state is AddFunction, so the body list for parameters[0] is
		// created or emptied and the frame moves to Add; the func line itself is not recorded. In
		// Add, every following line is appended, built-in or not. endfunc is not appended, because
		// its handler has already popped to the outer frame.
		KeywordDelegate handler;
		if ( mInternalKeywordDelegates.TryGetValue( keyword, out handler ) == true )
		{
			handler( parameters );

			switch( mCallStack[mCallStackDepth].processingType )
			{
				case ProcessingTypes.AddFunction:
					if ( mFunctionBlocks.TryGetValue( parameters[0], out mFunctionCache ) == true )
					{
						mFunctionCache.Clear();
					}
					else
					{
						mFunctionCache = new List<CaptureCollection>();
						mFunctionBlocks.Add( parameters[0], mFunctionCache );
					}
					mCallStack[mCallStackDepth].processingType = ProcessingTypes.Add;
					break;
				case ProcessingTypes.Add:
					mFunctionCache.Add( captures );
					break;
			}

			return true;
		}
		else
		{
			if ( mCallStack[mCallStackDepth].processingType == ProcessingTypes.Add )
			{
				mFunctionCache.Add( captures );
				return true;
			}
		}
		
		return false;
	}

	// ---------------------------------------

	public bool ProcessKeyword( string keyword, string[] parameters )
	{
		// Looks up host keywords and returns false when none matches, so Parse can try an
		// assignment.
		KeywordDelegate handler;
		if ( sKeywordDelegates.TryGetValue( keyword, out handler ) == true )
		{
			handler( parameters );
			return true;
		}
		
		return false;
	}

	// ---------------------------------------
	// INTERNAL KEYWORD CALLBACKS
	// ---------------------------------------

	void DeleteCB( string[] parameters )
	{
		if ( IsRunning == false )
		{
			return;
		}

		// Each name is deleted as a full dotted path from sGlobals, not from sRoot.
		foreach( string parameter in parameters )
		{
			Delete( parameter );
		}
	}

	// ---------------------------------------

	void LogCB( string[] parameters )
	{
		if ( IsRunning == false )
		{
			return;
		}

		// With no parameters, the whole global tree is logged. With one, a name found in the
		// global tree is logged as a setting and anything else is printed as text. With several,
		// each found value or literal is written on one line, separated by spaces.
		if ( (parameters.Length == 0) )
		{
			Log();
			return;
		}

		TTSetting setting;

		if ( parameters.Length == 1 )
		{
			// if it's a variable log it
			string name			= parameters[0];
			if ( GetIfExists( name, out setting ) == true )
			{
				setting.Log( name, 0 );
			}
			else
			{
				TTDebug.LogLine( name );
			}
		}
		else
		{
			foreach( string name in parameters )
			{
				if ( GetIfExists( name, out setting ) == true )
				{
					setting.LogValue();
				}
				else
				{
					TTDebug.Log( name );
				}

				TTDebug.Log( " " );
			}

			TTDebug.LogLine();
		}
	}

	// ---------------------------------------

	void ExportCB( string[] parameters )
	{
		if ( IsRunning == false )
		{
			return;
		}

		Export();
	}

	// ---------------------------------------

	void IncludeCB( string[] parameters )
	{
		if ( IsRunning == false )
		{
			return;
		}

		// The included text runs inside the current frames, and any functions it defines are added
		// to this instance's table.
		string fileName			= parameters[0];

		Load( fileName, true );
	}

	// ---------------------------------------

	void SetRootCB( string[] parameters )							// for cleaner script
	{
		SetRoot( parameters[0] );
	}

	// ---------------------------------------

	void SetCB( string[] parameters )
	{
		if ( IsRunning == false )
		{
			return;
		}

		// At least a name and one value are needed, e.g. Set speed 4 2 stores {4, 2} at speed
		// under sRoot, or under sGlobals when no root is set.
		if ( parameters.Length <= 1 )
		{ 
			throw new Exception( "Set not given enough parameters" );
		}
		
		string name = parameters[0];
		string[] nParameters		= new string[ parameters.Length - 1 ];
		for ( int i = 0; i < parameters.Length - 1; i++ )
		{
			nParameters[i]			= parameters[i+1];
		}

		Set( name, nParameters, sRoot );
	}

	// ---------------------------------------

	void AddCB( string[] parameters )
	{
		if ( IsRunning == false )
		{
			return;
		}

		if ( parameters.Length <= 1 )
		{ 
			throw new Exception( "Add not given enough parameters" );
		}
		
		string		name = parameters[0];
		string[] 	nParameters		= new string[ parameters.Length - 1 ];
		for ( int i = 0; i < parameters.Length - 1; i++ )
		{
			nParameters[i]			= parameters[i+1];
		}
		
		TTSetting setting;
		// An existing variable under sRoot gets the values appended through AddData; a missing one
		// is created as Set would create it.
		if ( sRoot.GetFast( name, out setting ) == true )
		{
			setting.AddData( nParameters );
			return;
		}

		Set( name, nParameters, sRoot );
	}

	// ---------------------------------------

	void FunctionCB( string[] parameters )
	{
		// Functions can be defined only at the outermost level; inside an if block or a call, the
		// definition is refused and logged.
		if ( mCallStackDepth != 0 )
		{
			TTDebug.Error( mFilename + ":Function defined within code block: " + parameters[0] );
			return;
		}

		// The definition gets its own frame at depth 1. The depth stays there through the body,
		// because if, else and endif neither push nor pop while recording.
		mCallStackDepth++;
		mCallStack[mCallStackDepth].blockType 		= BlockTypes.BlockFunction;
		mCallStack[mCallStackDepth].processingType 	= ProcessingTypes.AddFunction;
	}

	// ---------------------------------------

	void EndFunctionCB( string[] parameters )
	{
		// Only the frame pushed by func, at depth 1, can be closed by endfunc.
		if ( mCallStackDepth != 1 || mCallStack[mCallStackDepth].blockType != BlockTypes.BlockFunction )
		{
			TTDebug.Error( mFilename + ":EndFunction declared outside of function" );
			return;
		}

		mCallStackDepth--;
		// Clearing the cache ends recording, so later lines no longer reach the list.
		mFunctionCache 					= null;
	}

	// ---------------------------------------

	void CallCB( string[] parameters )
	{
		if ( IsRunning == false )
		{
			return;
		}

		// Runs as a subroutine on a new frame, so the caller's frame and state are back in place
		// when it returns.
		Call( parameters[0], true );
	}

	// ---------------------------------------

	void ReturnCB( string[] parameters )
	{
		if ( IsRunning == false )
		{
			return;
		}

		// Marks every frame from the current one down to the nearest function frame as Skip. The
		// rest of the body, including open if blocks, is read but not run, and if/endif still push
		// and pop so nesting stays balanced. At the top level, with no function frame, the main
		// frame is marked Skip and the rest of that text is skipped.
		int depth = mCallStackDepth;
		while ( depth > 0 && mCallStack[depth].blockType != BlockTypes.BlockFunction )
		{
			// skipping rest of code blocks if inside
			mCallStack[depth].processingType		= ProcessingTypes.Skip;
			depth--;
		}

		// skip function block
		mCallStack[depth].processingType		= ProcessingTypes.Skip;
	}

	// ---------------------------------------

	void IfCB( string[] parameters )
	{
		// While a function is being recorded, if is stored rather than evaluated. Otherwise a new
		// if frame is pushed, inheriting Skip whenever the enclosing frame is not running, so an
		// if inside a skipped or unmatched branch never runs.
		if ( IsAdding == true )
		{
			return;
		}

		// beginning a new block
		mCallStackDepth++;
		mCallStack[mCallStackDepth].blockType 			= BlockTypes.BlockIf;

		// If our current scope is not running then this one doesn't either 
		switch( mCallStack[mCallStackDepth-1].processingType )
		{
			case ProcessingTypes.Run:
				mCallStack[mCallStackDepth].processingType		= ProcessingTypes.Run;
				break;
			case ProcessingTypes.Skip:
			case ProcessingTypes.Test:
				mCallStack[mCallStackDepth].processingType		= ProcessingTypes.Skip;
				break;
		}

		ProcessIf( parameters );
	}

	// ---------------------------------------
	
	void ProcessIf( string[] parameters )
	{
		// A running if frame moves to Test and returns to Run only when the condition holds; a
		// skipped frame is left as it is. A Test frame, reached through else if, is evaluated
		// again.
		switch( mCallStack[mCallStackDepth].processingType	)
		{
			case ProcessingTypes.Run:
				mCallStack[mCallStackDepth].processingType		= ProcessingTypes.Test;
				break;
			case ProcessingTypes.Skip:
				return;
		}

		// A condition needs exactly three tokens: left operand, operator, right operand. The left
		// token is always passed to GetDefault on the global tree, with "false" for text operators
		// and "0" for numeric ones. The right token is read as a setting only if it contains a dot
		// and exists; otherwise it is used as literal text. E.g. if a.hp holds 5, if a.hp > 3
		// compares 5 > 3 and runs the block.
		if ( parameters.Length == 3 )
		{
			// if x1 == x2 where x1 could be a variable
			try
			{
				TTSetting setting;
				string value1;
				string value2;
				if ( parameters[1] == "==" 	)
				{
					value1	= GetDefault( parameters[0], "false" ).String;
					if ( (parameters[2].Contains( "." )) && 
						 (GetIfExists( parameters[2], out setting ) == true) )
					{
						value2		 = setting.String;
					}
					else
					{
						value2		 = parameters[2];
					}

					// The text comparison ignores letter case, so True equals true.
					if ( String.Compare( value1, value2, true ) == 0 )
					{
						mCallStack[mCallStackDepth].processingType		= ProcessingTypes.Run;
					}

				}
				else
				if ( parameters[1] == "!=" )
				{
					value1	= GetDefault( parameters[0], "false" ).String;
					if ( (parameters[2].Contains( "." )) && 
						 (GetIfExists( parameters[2], out setting ) == true) )
					{
						value2		 = setting.String;
					}
					else
					{
						value2		 = parameters[2];
					}

					if ( String.Compare( value1, value2, true ) != 0 )
					{
						mCallStack[mCallStackDepth].processingType		= ProcessingTypes.Run;
					}


				}
				else
				if ( parameters[1] == ">" 	)
				{
					float real1	= GetDefault( parameters[0], "0" ).Real;
					float real2;
					if ( (parameters[2].Contains( "." )) && 
						 (GetIfExists( parameters[2], out setting ) == true) )
					{
						real2			= setting.Real;
					}
					else
					{
					 	// A right-hand literal that is not a number leaves real2 at 0, since
					 	// TryParse sets its output to 0 on failure.
					 	float.TryParse( parameters[2], out real2 );
					}

					if ( real1 > real2 )
					{
						mCallStack[mCallStackDepth].processingType		= ProcessingTypes.Run;
					}
				}
				else
				if ( parameters[1] == ">=" 	)
				{
					float real1	= GetDefault( parameters[0], "0" ).Real;
					float real2;
					if ( (parameters[2].Contains( "." )) && 
						 (GetIfExists( parameters[2], out setting ) == true )	)
					{
						real2			= setting.Real;
					}
					else
					{
					 	float.TryParse( parameters[2], out real2 );
					}

					if ( real1 >= real2 )
					{
						mCallStack[mCallStackDepth].processingType		= ProcessingTypes.Run;
					}
				}
				else
				if ( parameters[1] == "<" 	)
				{
					float real1	= GetDefault( parameters[0], "0" ).Real;
					float real2;
					if ( (parameters[2].Contains( "." )) && 
						 (GetIfExists( parameters[2], out setting ) == true) )
					{
						real2			= setting.Real;
					}
					else
					{
					 	float.TryParse( parameters[2], out real2 );
					}

					if ( real1 < real2 )
					{
						mCallStack[mCallStackDepth].processingType		= ProcessingTypes.Run;
					}
				}
				else
				if ( parameters[1] == "<=" 	)
				{
					float real1	= GetDefault( parameters[0], "0" ).Real;
					float real2;
					if ( (parameters[2].Contains( "." )) && 
						 (GetIfExists( parameters[2], out setting ) == true) )
					{
						real2			= setting.Real;
					}
					else
					{
					 	float.TryParse( parameters[2], out real2 );
					}

					if ( real1 <= real2 )
					{
						mCallStack[mCallStackDepth].processingType		= ProcessingTypes.Run;
					}
				}
				else
				{
					TTDebug.Error( mFilename + ":Unknown operator on if statement: " + parameters[1] );
				}
			}
			catch( Exception )
			{
				// An exception leaves the frame in Test, so the branch does not run but a later
				// else or else if still can.
				TTDebug.Error( mFilename + ":Incorrect parameter on if statement: " + parameters[0] + " " + parameters[1] + " " + parameters[2] );
			}
		}
		else
		{
			// A wrong token count is only logged, and the frame likewise stays in Test.
			TTDebug.Error( mFilename + ":Incorrect number parameters on if statement: " + parameters.Length );
		}
	}
	
	// ---------------------------------------

	void ElseCB( string[] parameters )
	{
		// Like if, else is stored unchanged while a function is being recorded.
		if ( IsAdding == true )
		{
			return;
		}

		// A running frame has already taken its branch, so else switches it to Skip for the rest
		// of the chain, and a Skip frame stays skipped. Only a Test frame, whose earlier
		// conditions all failed, can run a plain else branch or evaluate an else if.
		switch( mCallStack[mCallStackDepth].processingType )			
		{
			case ProcessingTypes.Run:
				mCallStack[mCallStackDepth].processingType		= ProcessingTypes.Skip;	
				break;
			case ProcessingTypes.Skip:
				break;
				
			default:
				// else if recognition
				if ( (parameters.Length > 0) && (String.Compare( parameters[0], "If", true ) == 0) )
				{
   					// Drops the leading If token so ProcessIf sees the usual three tokens, e.g.
   					// else if x == 1 becomes {x, ==, 1}.
   					string[] nParameters		= new string[ parameters.Length - 1 ];
					for ( int i = 1; i < parameters.Length; i++ )
					{
						nParameters[i-1]			= parameters[i];
					}
					parameters			= nParameters;

					ProcessIf( parameters );
				}
				else
				{
					mCallStack[mCallStackDepth].processingType		= ProcessingTypes.Run;	
				}
				break;
		}
	}
	
	// ---------------------------------------

	void EndIfCB( string[] parameters )
	{
		if ( IsAdding == true )
		{
			return;
		}

		// An endif must close an if frame. Popping it returns control to the enclosing block's
		// state.
		if ( (mCallStackDepth == 0) || (mCallStack[mCallStackDepth].blockType != BlockTypes.BlockIf) )
		{
			TTDebug.Error( mFilename + ":Unexpected EndIf" );
			return;
		}
		
		mCallStackDepth--;
	}

	// ---------------------------------------

}
