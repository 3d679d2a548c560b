/*
 * Collects menu definitions from script: the AddMenu keyword records a MenuDef with its type and
 * parent for each entry while InitialiseApp parses the menu config. MenuDef stores only those two
 * names, and CloneConfiguration returns a shallow copy.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.UI;
using SimplexNoise;
using Tuna;

#region MenuDef

public class MenuDef
{
    #region Fields

    public string m_Type;               //The type of emitter

    public string m_ParentName;        //Configuration of initial values taken from prior def

    #endregion Fields

    #region Methods

    public MenuDef(string type, string parentName)
    {
        m_Type = type;
        m_ParentName = parentName;
    }

    public MenuDef CloneConfiguration()
    {
        // MemberwiseClone copies both string references into a new MenuDef.
        MenuDef newDef = (MenuDef)MemberwiseClone();

        return newDef;
    }

    #endregion Methods
}

#endregion MenuDef

#region MenuManager

public class MenuManager
{
    #region Fields

    private Dictionary<string, MenuDef> m_MenuDefs;

    private List<MenuDef> m_MenuDefList;

    #endregion Fields

    #region Methods

    //Initialisation
    public MenuManager()
    {
        TTScript.AddKeywordDelegate("AddMenu", AddMenuCB);

        m_MenuDefs = new Dictionary<string, MenuDef>(64);
        m_MenuDefList = new List<MenuDef>(64);
    }

    public void InitialiseApp()
    {
        App.sGlobalParser.Load("/Application/Settings/Menus.cfg");

        m_MenuDefList.Clear();
        // AddMenu runs only during the Load above; once the list is null, later AddMenu calls have
        // no list to add to.
        m_MenuDefList = null;
    }

    private bool ReadProperty(object o, PropertyInfo property, TTSetting setting)
    {
        return false;
    }

    #endregion Methods

    #region CallbackMethods

    /// <summary>
    /// Same parsing rules as AddGrass: case-insensitive names, each followed by its value. Parent
    /// defaults to "Default", and Default itself gets none.
    /// </summary>
    private void AddMenuCB(string[] parameters)
    {
        String type = null;
        String parentName = "Default";

        for (int i = 0; i < parameters.Length; ++i)
        {
            string parameter = parameters[i];

            if (string.Compare(parameter, "Type", true) == 0)
            {
                type = parameters[++i];
            }
            else if (string.Compare(parameter, "Parent", true) == 0)
            {
                parentName = parameters[++i];
            }
            else
            {
                throw new Exception("Unknown Parameter:" + parameter);
            }
        }

        if (type == null)
        {
            throw new Exception("Missing Type or Class/Parent parameter");
        }

        MenuDef menuDef = new MenuDef(type, type != "Default" ? parentName : null);

        m_MenuDefList.Add(menuDef);

        // Sets the script root to "Menu." plus the type.
        TTScript.SetRoot("Menu." + type);
    }

    #endregion CallbackMethods
}

#endregion MenuManager
