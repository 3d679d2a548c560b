using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using Tuna;
using ZalsaLix;

/// <summary>
/// Tunablenobwij Setting Files
/// </summary>
public class TTSetting
{
	public Dictionary<string, TTSetting> mLocalSettings = null;
	
	public int Integer { get; set; }
	
	public float Real { get; set; }

	/// <summary>
	/// Holds the raw text; Boolean parses it and SetData(string[]) rebuilds it as the comma-joined
	/// list of all parameters.
	/// </summary>
	public string String { get; set; }

	public int[] Integers { get; set;}
	
	public float[] Reals { get; set; }
	
	public string[] Strings { get; set; }

	public bool Boolean
	{
		get
		{
			try
			{
				// Parses the comma-joined String, so a multi-value setting such as "true,false"
				// fails here and reads as false.
				return Boolean.Parse(String);
			}
			catch (Exception)
			{
				TTDebug.Error("Type not boolean - check true/false spelling!");
				return false;
			}
		}
	}
	
	public Vector2 Vector2
	{
		get
		{
			try
			{
				return new Vector2(Reals[0], Reals[1]);
			}
			catch (Exception)
			{
				// An implicit conversion from Vector3 to Vector2 is relied on here; a missing or
				// short Reals array yields zero.
				return Vector3.zero;
			}
		}
	}
	
	public Vector3 Vector3
	{
		get
		{
			try
			{
				return new Vector3(Reals[0], Reals[1], Reals[2]);
			}
			catch (Exception)
			{
				return Vector3.zero;
			}
		}
	}
	
	public Color Color3
	{
		get
		{
			try
			{
				// Components are stored as 0-255 and scaled to 0-1, e.g. 255,128,0 gives (1,
				// 0.502, 0).
				return new Color(Reals[0]/255, Reals[1]/255, Reals[2]/255);
			}
			catch (Exception)
			{
				return Color.black;
			}
		}
	}
	
	public Color Color4
	{
		get
		{
			try
			{
				// Three values fall back to Color3 so the alpha keeps the Color default instead of
				// indexing past the array.
				if (Reals.Length == 3)
				{
					return Color3;
				}
				else
				{
					return new Color( Reals[0]/255, Reals[1]/255, Reals[2]/255, Reals[3]/255);
				}
			}
			catch (Exception)
			{
				return Color.black;
			}
		}
	}
	
	/// <summary>
	/// Settings Count
	/// </summary>
	/// <returns>number of TTSettings instances</returns>
	public int Count
	{
		get
		{
			if(mLocalSettings == null)
				return 0;
			else
				return mLocalSettings.Count;
		}
	}
		
	/// <summary>
	/// Efficient access to all settings within this setting
	/// </summary>
	public IEnumerable<KeyValuePair<string, TTSetting> > Settings
	{
		get
		{
			// Throws when mLocalSettings is null, unlike Count which returns 0 for a leaf.
			foreach (KeyValuePair<string, TTSetting> kvp in mLocalSettings)
			{
				yield return kvp;
			}
		}
	}

	/// <summary>
	/// Initialize a new TTSetting with single parameter
	/// </summary>
	/// <param name="parameter">parameter as (string)</param>
	public TTSetting(string parameter = "0")
	{
		SetData(parameter);
	}

	/// <summary>
	/// Set data into setting (Single parameter)
	/// </summary>
	public void SetData(string parameter)
	{
		try
		{
			float val;
			// TryParse leaves val at 0 for non-numeric text, so a word parameter stores 0 in Real
			// and Integer while String keeps the text.
			float.TryParse(parameter, out val);
			
			this.Real = val;
			// The cast truncates toward zero: "2.9" gives 2 and "-2.9" gives -2.
			this.Integer = (int)val;
			
			this.Integers = new int[1];
			this.Reals = new float[1];
			this.Integers[0] = Integer;
			this.Reals[0] = Real;
		}
		catch (Exception)
		{
			this.Integers = null;
			this.Reals = null;
		}
		
		this.String = parameter;
		this.Strings = new string[1];
		this.Strings[0] = parameter;
	}
	
	/// <summary>
	/// Set data into setting (Variable parameter list)
	/// </summary>
	public void SetData(string[] parameters)
	{
		// Runs the single-value path first so index 0 and String are set before the arrays are
		// replaced with full-length ones.
		SetData(parameters[0]);
		
		this.Integers = new int[parameters.Length];
		this.Reals =  new float[parameters.Length];
		this.Strings = new string[parameters.Length];
		
		this.Integers[0] = this.Integer;
		this.Reals[0] = this.Real;
		this.Strings[0] = this.String;
		
		for (int i = 1; i < parameters.Length; i++)
		{
			try
			{
				// A value that does not parse leaves 0 in Reals[i] and Integers[i]; the string is
				// still kept below.
				float.TryParse(parameters[i], out this.Reals[i]);
				this.Integers[i] = (int)this.Reals[i];
			}
			catch (Exception)
			{
				// the parameter is not a float.
			}
			this.Strings[i] = parameters[i];
			// String becomes the comma-joined list, e.g. {"1","2","3"} gives "1,2,3".
			this.String = this.String + "," + parameters[i];
		}
	}

	/// <summary>
	/// Easy way to set new TTSetting data
	/// </summary>
	public TTSetting Set(string name, string parameter = "0")
	{
		return TTScript.Set(name, new string[] { parameter, }, this);
	}

	public TTSetting Set(string name, string[] parameters)
	{
		return TTScript.Set(name, parameters, this);
	}
	
	public TTSetting Set(string name, float value)
	{
		return TTScript.Set(name, new string[] { value.ToString() }, this);
	}

	public TTSetting Set(string name, int value)
	{
		return TTScript.Set(name, new string[] { value.ToString() }, this);
	}
	
	public TTSetting Set(string name, bool value)
	{
		return TTScript.Set(name, new string[] { value.ToString() }, this);
	}
	
	public TTSetting Set(string name, Vector2 value)
	{
		return TTScript.Set(name, new string[] { value.x.ToString(), value.y.ToString() }, this);
	}
	
	public TTSetting Set(string name, Vector3 value)
	{
		return TTScript.Set(name, new string[] {
				value.x.ToString(),
				value.y.ToString(),
				value.z.ToString() }, this);
	}
	
	public void Delete(string name)
	{
		TTScript.Delete(name, this);
	}

	public void AddData(string[] parameters) //when a setting x appears twice in the console
	{
		// Appends to the current values, e.g. existing {"1"} plus {"2","3"} becomes {"1","2","3"},
		// then all arrays are rebuilt.
		int size = Strings.Length + parameters.Length;		
		string[]  newData = new string[size];
		
		for (int i = 0; i < Strings.Length; i++)
		{
			newData[i] = Strings[i];
		}
		
		for (int i = 0; i < parameters.Length; i++)
		{
			newData[Strings.Length + i] = parameters[i] ;
		}
		
		SetData(newData);
	}
	
	/// <summary>
	/// Get Setting with (detailed) name
	/// </summary>
	/// <param name="name"></param>
	/// <returns>null if not found</returns>
	public TTSetting Get(string name)
	{
		TTSetting setting = null;
		
		Dictionary<string, TTSetting> localSetting = mLocalSettings;
	
        // split tags
        foreach (Match m in Regex.Matches(name, @"([\w\d_\-]+)\.*", RegexOptions.IgnoreCase))
        {
			if (localSetting != null)
			{
				localSetting.TryGetValue(m.Groups[1].ToString(), out setting);
				if (setting == null)
				{
					//break the loop
					break;
				}
				else
				{
					// switch to this setting
					localSetting = setting.mLocalSettings;
				}
			}
			else
			{
				// A path longer than the tree, e.g. "leaf.child", fails here because the leaf has
				// no children.
				setting = null;
				break;
			}
        }
        
		// An empty name or one with no matching segment also ends here as not found.
		if (setting != null)
		{
			return setting;
		}
		else
		{
			TTDebug.Warning("Get: Setting not found: " + name);
			return null;
		}
	}
	
	/// <summary>
	/// Get Setting with (detailed) name
	/// </summary>
	/// <param name="name">setting name</param>
	/// <param name="defaultParam">setting default value (when it's not found in settings file)</param>
	/// <returns></returns>
	public TTSetting GetDefault(string name, string defaultParameter = "")
	{
		TTSetting setting = null;
		
		Dictionary<string, TTSetting> localSetting = mLocalSettings;
		
        // split tags
        foreach (Match m in Regex.Matches(name, @"([\w\d_\-]+)\.*", RegexOptions.IgnoreCase))
        {
			if (localSetting != null)
			{
				localSetting.TryGetValue(m.Groups[1].ToString(), out setting);
				if (setting == null)
				{
					//break the loop
					break;
				}
				else
				{
					// switch to this setting
					localSetting = setting.mLocalSettings;
				}
			}
			else
			{
				setting = null;
				break;
			}
        }
        
		if (setting == null)
		{
			// The default is created through TTScript.Set with the full path name rather than
			// through this instance.
			setting = TTScript.Set(name, defaultParameter);
		}
		
		return setting;
	}
	
	/// <summary>
	/// Get Setting that may or may not exist
	/// </summary>
	/// <param name="name">setting name</param>
	/// <param name="setting">output setting</param>
	/// <returns></returns>
	public bool GetIfExists(string name, out TTSetting setting)
	{
		setting = null;
		
		Dictionary<string, TTSetting> localSetting = mLocalSettings;
		
        // split tags
        foreach (Match m in Regex.Matches(name, @"([\w\d_\-]+)\.*", RegexOptions.IgnoreCase))
        {
			if (localSetting != null)
			{
				localSetting.TryGetValue(m.Groups[1].ToString(), out setting);
				if (setting == null)
				{
					// break the loop
					break;
				}
				else
				{
					// switch to this setting
					localSetting = setting.mLocalSettings;
				}
			}
			else
			{
				setting = null;
				break;
			}
        }

		// Same walk as Get but without the warning, so absent settings can be probed quietly.
		return (setting != null) ;
	}
	
	/// <summary>
	/// Gets if setting exists (just this level)
	/// </summary>
	/// <param name="name">Name.</param>
	/// <param name="setting">Setting.</param>
	public bool GetFast(string name, out TTSetting setting)
	{
		// Looks up one key only; a dotted name is treated as a literal key.
		setting = null;
		if (mLocalSettings != null)
			mLocalSettings.TryGetValue(name, out setting);
		return (setting != null);
	}
	
	/// <summary>
	/// Check if a setting exists or not (without warnings)
	/// </summary>
	/// <param name="name"></param>
	/// <returns></returns>
	public bool Exists(string name)
	{
		TTSetting setting = null;
		
		Dictionary<string, TTSetting> localSetting = mLocalSettings;
		
        // split tags
        foreach (Match m in Regex.Matches(name, @"([\w\d_\-]+)\.*", RegexOptions.IgnoreCase))
        {
			if (localSetting != null)
			{
				localSetting.TryGetValue(m.Groups[1].ToString(), out setting);
				if (setting == null)
				{
					//break the loop
					break;
				}
				else
				{
					// switch to this setting
					localSetting = setting.mLocalSettings;
				}
			}
			else
			{
				setting = null;
				break;
			}
        }
        
		return (setting != null);
	}
	
	/// <summary>
	/// Mirror the specified settings
	/// </summary>
	/// <param name="setting"> The </param>
	public void Mirror(TTSetting setting)
	{
		// Shares the child dictionary by reference, so later adds or deletes through either
		// setting affect both.
		mLocalSettings = setting.mLocalSettings;
	}
	
	/// <summary>
	/// Get the setting names.
	/// </summary>
	/// <returns> The setting names. </returns>
	public string[] GetSettingNames()
	{
		if (mLocalSettings != null)
		{
			int index = this.mLocalSettings.Count;
			string[] names = new string[index];
			
			index = 0;
			foreach (string id in mLocalSettings.Keys)
			{
				names[index++] = id;
			}
			return names;
		}
		else
		{
			return null;
		}
	}
	
	#region debug tools :)
	/// <summary>
	/// Log the specified prepend and indent.
	/// </summary>
	/// <param name="prepend"> The prepend.			 </param>
	/// <param name="indent"> The indent.			 </param>
	public void Log(string prepend = "",int indent = 0)
	{	
		// The dot is appended before recursing, so nested leaves log as ".parent.child".
		prepend += ".";
		if(this.mLocalSettings != null)
		{
			foreach(KeyValuePair<string,TTSetting> setting in mLocalSettings)
			{
				// Indentation goes through Log without a line end so the following LogLine
				// continues the same line.
				for(int i=0;i<indent;i++)TTDebug.Log("\t");
				
				if(setting.Value.mLocalSettings != null)
				{
					TTDebug.LogLine("+" + setting.Key);
					setting.Value.Log(prepend + setting.Key,indent + 1);
				}
				else
				{
					TTDebug.LogLine(prepend + setting.Key + "\t\t\t\t" + setting.Value.String);
				}	
			}
		}
		else
		{
			TTDebug.LogLine(this.String);
		}
	}

	public void LogValue()
	{
		TTDebug.Log(this.String);
	}
	
	/// <summary>
	/// Export the specified writer and prepend.
	/// </summary>
	/// <param name="writer"> Writer. </param>
	/// <param name="prepend"> Prepend. </param>
	public void Export(StringWriter writer=null, string prepend="")
	{
		// Throws on a leaf with no children; call it on a setting whose mLocalSettings is set.
		foreach(KeyValuePair<string,TTSetting> setting in mLocalSettings)
		{
			if(setting.Value.mLocalSettings != null)
			{
				// Only leaves are written, each with its full dotted path, e.g.
				// "a.b.c<tabs>value".
				setting.Value.Export(writer, prepend + setting.Key + ".");
			}
			else
			{
				string s = prepend + setting.Key + "\t\t\t\t" + setting.Value.String;
				
				if (writer != null)
				{
					writer.WriteLine(s);
				}
				else 
				{
					TTDebug.LogLine(s);
				}
			}	
		}
	}
	#endregion
	
}
