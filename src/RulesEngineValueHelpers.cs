/*
 * Extension helpers over the builder and workspace. They look up choice options and chosen or
 * present elements by type, shorten Update calls, load a character file and resolve portrait
 * images. A portrait comes from the stored "Character Portrait" text first. Failing that, a
 * default name is built from the class, with hybrid and essentials classes mapped to a base class,
 * or from the race. That name is loaded from the application package, then the site of origin,
 * then generic.png.
 */
using D20RulesEngine;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using AlviVik.XAMLUtilities;

namespace RulesEngineCommon
{
    public unsafe static class RulesEngineValueHelpers
    {
        public static RulesElement* GetChoiceElementByName(this ICharacterBuilderState builder, D20Type* type, string choiceName)
        {
            M_D20Choice choice = null;
            // Only the first choice of the type is searched; the first option whose name matches,
            // ignoring case, is returned, or null if none does.
            if ((choice = builder.Workspace.IterateCharChoices(choice, type)) != null)
            {
                for (uint i = 0; i < choice.choice_count; i++)
                {
                    RulesElement* element = choice.ChoiceElement(i);

                    if (string.Equals(builder.Workspace.RulesElementName(element), choiceName, StringComparison.InvariantCultureIgnoreCase))
                        return element;
                }
            }

            return null;
        }
        public static void Update(this ICharacterBuilderState builder, bool quickUpdate)
        {
            builder.Update(quickUpdate, false);
        }
        /// <summary>
        /// Both overloads pass false for isNewChar; this one also asks for a full, non-quick
        /// update.
        /// </summary>
        public static void Update(this ICharacterBuilderState builder)
        {
            builder.Update(false, false);
        }

        public static String CleanNameString(String name)
        {
            // The code to locate the portrait bitmap doesn't handle names
            // with commas properly, so commas are replaced with underbars.
            return name.Replace(',', '_');
        }

        public static string GetDefaultPortraitName(this ICharacterBuilderState builder, string racename, string classname)
        {
            //start of hybrid hack
            if (string.Equals(classname, "Hybrid", StringComparison.CurrentCultureIgnoreCase)) {
                // For a class named Hybrid, the character's first hybrid-class element supplies
                // the real name, minus its seven-character "Hybrid " prefix, e.g. "Hybrid X"
                // becomes "X"; without that element the name stays "Hybrid".
                CharElement* hybclass_elem = builder.Workspace.IterateCharElements(null, builder.Workspace.StockTypeHybridClass());
                if (hybclass_elem != null) {
                    RulesElement* rulesel = builder.Workspace.CharToRulesElement(hybclass_elem);
                    if (rulesel != null) {
                        classname = builder.Workspace.RulesElementName(rulesel);
                        // all hybrid classes start with "Hybrid "!
                        if (classname.ToLower().StartsWith("hybrid ")) classname = classname.Substring(7);
                    }
                }
            }
            //end of hybrid hack

            if (classname != null) {

                //start of essentials hack
                D20Workspace ws = builder.Workspace;
                // An essentials class is replaced by the class named in its _ParentClass field if
                // that class is found; e.g. a resulting class "A,B" gives
                // portrait\ClassPortA_B.png.
                RulesElement* class_el = ws.FindRulesElement(classname, ws.StockTypeClass());
                if (class_el != null && ws.RulesElementIsEssentials(class_el)) {
                    String p_class_name = ws.RulesElementField(class_el, "_ParentClass");
                    RulesElement* parent_class_el = ws.FindRulesElement(p_class_name, ws.StockTypeClass());
                    if (parent_class_el != null)
                        classname = ws.RulesElementName(parent_class_el);
                }
                //end of essentials hack

                return "portrait\\ClassPort" + CleanNameString(classname) + ".png";
            }
            else if (racename != null)
                return "portrait\\RacePort" + CleanNameString(racename) + ".png";
            // Reached only when both the class and the race are null.
            return null;
        }

        public static BitmapImage Portrait(this ICharacterBuilderState builder)
        {
            // Any exception during the lookup yields null instead of reaching the caller.
            try
            {
                // A stored portrait that loads is returned as-is; a null image falls through to
                // the class or race default.
                string portraitname = builder.Workspace.GetTextString("Character Portrait");
                BitmapImage image = ImageHelpers.ImageFromUri(portraitname);
                if (image != null)
                    return image;

                // Portrait name wasn't set, we're going to need to look up a default
                // portrait based on the character's race/class
                String Race = builder.CharacterData.CharacterInfo.Race;
                String Class = builder.CharacterData.CharacterInfo.Class;

                portraitname = builder.GetDefaultPortraitName(Race, Class);
                // useGeneric is false, yet GetImage still falls back to generic.png when a named
                // file fails in both locations; null comes back only when no default name exists.
                image = GetImage(portraitname, false);
                if (image != null)
                    return image;

                // No portrait could be found.
                return null;
            }
            catch
            {
                // Eat the exception; no portrait is returned.
                return null;
            }
        }

        //Returns null only if no name is given and useGeneric is false;
        //otherwise generic.png is used if the image is not found.

        public static BitmapImage GetImage(string name, bool useGeneric)
        {
            Uri uri;
            // A name without a dot gets .bmp appended, e.g. "foo" loads images/foo.bmp, while
            // "portrait\ClassPortX.png" is used as given.
            if (!string.IsNullOrEmpty(name))
                if (!name.Contains(".")) uri = new Uri("pack://application:,,,/images/" + name + ".bmp");
                else uri = new Uri("pack://application:,,,/images/" + name);
            else
                if (useGeneric) uri = new Uri("pack://application:,,,/images/portrait/generic.png");
                else return null;
            // A failed load here throws, which sends the lookup on to the site-of-origin path
            // under the same extension rule.
            try
            {
                //try to get portrait from application
                return new BitmapImage(uri);
            } catch(Exception)
            {
                try
                {
                    //try to get portrait from siteoforigin
                    if (!string.IsNullOrEmpty(name) && name.Contains(".")) uri = new Uri("pack://siteoforigin:,,,/images/" + name);
                    else uri = new Uri("pack://siteoforigin:,,,/images/" + name + ".bmp");
                    return new BitmapImage(uri);
                } catch // if opening portrait from siteoforigin failed too it's safe to assume the portrait is not here
                {
                    //use generic.png
                    uri = new Uri("pack://application:,,,/images/portrait/generic.png");
                    // This last attempt isn't caught, so if generic.png can't be loaded the
                    // exception reaches the caller.
                    return new BitmapImage(uri);
                }
            }
        }

        #region Character Loading/Saving Functions
        public static D20Char LoadD20Char(this ICharacterBuilderState builder, LocalFileInfo fileInfo)
        {
            D20Char theChar = new D20Char();
            // LoadSucceeded is read only after FileInfo and Owner are assigned; a failed load
            // returns null.
            theChar.FileInfo = fileInfo;
            theChar.Owner = builder;
            if (!theChar.LoadSucceeded)
                return null;

            return theChar;
        }
        #endregion

        #region Rules Element helper functions
        public static String GetChoiceStringValue(this D20Workspace ws, D20Type* choiceType)
        {
            // Gives the chosen element's name for the first choice of the type, or null when there
            // is no such choice or nothing is chosen.
            RulesElement* chosenElement = ws.GetChosenElement(choiceType);
            if (chosenElement != null)
                return ws.RulesElementName(chosenElement);
            return null;
        }

        public static String GetTypeStringValue(this D20Workspace ws, D20Type* choiceType)
        {
            // Uses the character's first element of the type, the same lookup that
            // TypeStringPropertyStorageAttribute makes.
            RulesElement* element = ws.CharToRulesElement(ws.IterateCharElements(null, choiceType));
            if (element != null)
                return ws.RulesElementName(element);
            return null;
        }

        public static RulesElement* GetChosenElement(this D20Workspace ws, D20Type* choiceType)
        {
            M_D20Choice choice;
            // Only the first choice of the type is consulted; the result is null when the
            // character has none.
            if ((choice = ws.IterateCharChoices(null, choiceType)) != null)
                return choice.ChosenElement();

            return null;
        }

        #endregion
    }
}
