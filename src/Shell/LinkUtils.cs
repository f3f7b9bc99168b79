/*
 * Turns dropped files, .lnk shortcuts, .url files and shell item ID lists into Link targets and
 * icons, then launches or titles them through native exports in MyDockLib.dll. LoadLink first
 * builds the target and then the icon, which copies the target's path and Pidl as its default.
 * DoesLinkExist gates both ExecuteLink and the LinkTarget title lookup. GenericizePath rewrites
 * absolute paths into portable text using %DOCKDIR% and %NAME% tokens, or a bare file name.
 * ResolvePath reverses this by expanding tokens, trying Program Files variants and finally asking
 * the native resolver.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace MyDock.Shell {
    public static class LinkUtils {
        /// <summary>
        /// Every native text output below is written into a StringBuilder whose capacity the caller
        /// sets, always 4000 characters here, and each call's bool result is ignored by the callers
        /// shown.
        /// </summary>
        [DllImport("MyDockLib.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        static extern bool Shell_CheckExists(string Path, IntPtr Pidl);

        [DllImport("MyDockLib.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern bool Shell_Execute(string Path, string Arguments, string WorkingPath, IntPtr Pidl);

        [DllImport("MyDockLib.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        static extern bool Shell_GetTitle(string Path, IntPtr Pidl, StringBuilder Result);

        [DllImport("MyDockLib.dll", ExactSpelling = true)]
        static extern void Pidl_Free(IntPtr Pidl);

        [DllImport("MyDockLib.dll", ExactSpelling = true)]
        static extern int Pidl_GetSize(IntPtr Pidl);

        [DllImport("MyDockLib.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        static extern bool Shell_GetUrlPath(string Path, StringBuilder UrlOut);

        [DllImport("MyDockLib.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        static extern bool Shell_GetLnkPath(string Path, StringBuilder PathOut, StringBuilder ArgumentsOut, StringBuilder WorkingPathOut, ref IntPtr PidlOut, ref int PidlSizeOut);

        [DllImport("MyDockLib.dll", EntryPoint = "Shell_GetLnkPath", ExactSpelling = true, CharSet = CharSet.Unicode)]
        static extern bool Shell_GetLnkPathAlt(string Path, StringBuilder PathOut, StringBuilder ArgumentsOut, IntPtr Null1, IntPtr Null2, IntPtr Null3);

        [DllImport("MyDockLib.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        static extern bool Shell_GetLnkIcon(string Path, StringBuilder IconPathOut, ref int IconIndexOut);

        [DllImport("MyDockLib.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        static extern bool AdvancedResolveFile(string PathIn, StringBuilder PathOut);

        /// <summary>
        /// Passes both the resolved path and the ID list, so the native check can use either. The
        /// Pidl read from the target is disposed as soon as the call returns.
        /// </summary>
        public static bool DoesLinkExist(LinkTarget Link) {
            bool retval = false;
            using (Pidl pid = Link.Pidl) retval = Shell_CheckExists(Link.PathResolved, pid.PidlPtr);
            return retval;
        }

        public static bool ExecuteLink(Link Link) {
            return ExecuteLink(Link.Target);
        }

        /// <summary>
        /// Checks existence before launching, and any exception from either step is swallowed.
        /// </summary>
        public static bool ExecuteLink(LinkTarget Link) {
            bool retval = false;
            try {
                if (!DoesLinkExist(Link))
                    return false;
                using (Pidl pid = Link.Pidl)
                    retval = Shell_Execute(Link.PathResolved, Link.ArgumentsResolved, Link.WorkingPathResolved, pid.PidlPtr);
            } catch { }
            // False when the target is missing, or when the execute call throws or reports failure.
            return retval;
        }

        public static string GetLinkTitle(Link Link) {
            return GetLinkTitle(Link.Target);
        }

        /// <summary>
        /// Returns an empty string when the target does not exist. Otherwise it takes the native
        /// title, falling back to the file name.
        /// </summary>
        public static string GetLinkTitle(LinkTarget Link) {
            if (!DoesLinkExist(Link))
                return "";

            string text = "";
            using (Pidl pid = Link.Pidl) {
                StringBuilder title = new StringBuilder(4000);
                Shell_GetTitle(Link.PathResolved, pid.PidlPtr, title);
                text = title.ToString();
            }

            // The fallback strips the folder and the last extension. For example,
            // C:\Apps\tool.v2.exe becomes tool.v2. Because the dot test is > 0, a name such as
            // .profile keeps its leading dot.
            if (text == "") {
                text = Link.PathResolved;
                if (text.LastIndexOf('\\') >= 0)
                    text = text.Substring(text.LastIndexOf('\\') + 1);
                if (text.LastIndexOf('.') > 0)
                    text = text.Substring(0, text.LastIndexOf('.'));
            }
            return text;
        }

        /// <summary>
        /// Unlike the LinkTarget overload, this one neither checks existence nor passes an ID list
        /// (IntPtr.Zero), and it uses the same file-name fallback.
        /// </summary>
        public static string GetLinkTitle(string Path) {
            string text = "";
            StringBuilder title = new StringBuilder(4000);
            Shell_GetTitle(Path, IntPtr.Zero, title);
            text = title.ToString();

            if (text == "") {
                text = Path;
                if (text.LastIndexOf('\\') >= 0)
                    text = text.Substring(text.LastIndexOf('\\') + 1);
                if (text.LastIndexOf('.') > 0)
                    text = text.Substring(0, text.LastIndexOf('.'));
            }
            return text;
        }

        /// <summary>
        /// The target must be built before the icon, because GetIconFromDragDrop copies the
        /// target's Path and Pidl. When a text path was found, the stored ID-list data is cleared
        /// so the link is kept by path alone.
        /// </summary>
        public static Link LoadLink(string PathOfFile) {
            Link link = new Link();
            link.Target = GetLinkTargetFromDragDrop(PathOfFile);
            link.Icon = GetIconFromDragDrop(PathOfFile, link.Target);
            if (link.Target.Path != "")
                link.Target.PidlData = null;
            if (link.Icon.Path != "")
                link.Icon.PidlData = null;
            return link;
        }

        /// <summary>
        /// Passes an empty path, so the icon keeps the defaults copied from the target, including
        /// its Pidl.
        /// </summary>
        public static Link LoadLink(IntPtr PidlTarget) {
            Link link = new Link();
            link.Target = GetLinkTargetFromDragDrop(PidlTarget);
            link.Icon = GetIconFromDragDrop("", link.Target);
            return link;
        }

        /// <summary>
        /// Returns true if any of the four fields changed. Only in that case does it set Generic,
        /// and it never sets Generic back to false.
        /// </summary>
        public static bool GenericizeLink(Link Link) {
            bool result = false;
            string path = "";

            path = GenericizePath(Link.Target.Path);
            if (Link.Target.Path != path) {
                Link.Target.Path = path;
                result = true;
            }

            path = GenericizePath(Link.Target.Arguments);
            if (Link.Target.Arguments != path) {
                Link.Target.Arguments = path;
                result = true;
            }

            path = GenericizePath(Link.Target.WorkingPath);
            if (Link.Target.WorkingPath != path) {
                Link.Target.WorkingPath = path;
                result = true;
            }

            path = GenericizePath(Link.Icon.Path);
            if (Link.Icon.Path != path) {
                Link.Icon.Path = path;
                result = true;
            }

            if (result)
                Link.Generic = true;

            return result;
        }

        private static LinkTarget GetLinkTargetFromDragDrop(IntPtr Pidl) {
            LinkTarget lt = new LinkTarget();
            // The size comes from native code. The incoming pointer is not freed here, unlike the
            // .lnk branch below.
            lt.Pidl = new Pidl(Pidl, Pidl_GetSize(Pidl));
            return lt;
        }

        public static LinkTarget GetLinkTargetFromDragDrop(string InputtedPath) {
            LinkTarget lt = new LinkTarget();
            lt.Path = InputtedPath;

            // The extension test is case-insensitive. A .url file only replaces Path, so Arguments
            // and WorkingPath keep their defaults.
            if (InputtedPath.ToLower().EndsWith(".url")) {
                StringBuilder pathout = new StringBuilder(4000);
                Shell_GetUrlPath(InputtedPath, pathout);
                lt.Path = pathout.ToString();
            } else if (InputtedPath.ToLower().EndsWith(".lnk")) {
                IntPtr pidl = IntPtr.Zero;
                int pidl_size = 0;
                StringBuilder pathout = new StringBuilder(4000);
                StringBuilder argsout = new StringBuilder(4000);
                StringBuilder path_workingout = new StringBuilder(4000);
                // If the native call writes nothing, the outputs stay empty strings, and pidl
                // stays zero so no Pidl is set.
                Shell_GetLnkPath(InputtedPath, pathout, argsout, path_workingout, ref pidl, ref pidl_size);
                lt.Path = pathout.ToString();
                lt.Arguments = argsout.ToString();
                lt.WorkingPath = path_workingout.ToString();
                if (pidl != IntPtr.Zero) {
                    // The Pidl object is built from the pointer before Pidl_Free releases the
                    // native allocation; reversing these two lines would read freed memory.
                    lt.Pidl = new Pidl(pidl, pidl_size);
                    Pidl_Free(pidl);
                }
            }
            return lt;
        }

        private static LinkIcon GetIconFromDragDrop(string InputtedPath, LinkTarget Link) {
            // Defaults: the target's path, icon index 0 and the target's ID list. These are used
            // whenever the input is neither a URL nor a .lnk.
            LinkIcon linkimg = new LinkIcon();
            linkimg.Path = Link.Path;
            linkimg.Index = 0;
            linkimg.Pidl = Link.Pidl;
            // Anything ending in .url or containing "://" gets the bundled data\weblink.html under
            // Utils.CurrentFolder as its icon source.
            if (InputtedPath.ToLower().EndsWith(".url") || InputtedPath.Contains("://")) //treat as a URL
            {
                linkimg.Path = Path.Combine(Utils.CurrentFolder, "data\\weblink.html");
            } else if (InputtedPath.ToLower().EndsWith(".lnk")) {
                int iconIndex = 0;
                StringBuilder iconPath = new StringBuilder(4000);
                Shell_GetLnkIcon(InputtedPath, iconPath, ref iconIndex);
                // An empty icon path means the shortcut names no icon of its own, so the target's
                // path at index 0 is used instead.
                if (iconPath.ToString() == "") {
                    linkimg.Path = Link.Path;
                    linkimg.Index = 0;
                } else {
                    linkimg.Path = iconPath.ToString();
                    linkimg.Index = iconIndex;
                }
            }
            return linkimg;
        }

        /// <summary>
        /// Finds the first match on lowercased copies but slices the original string, so the case
        /// of the surrounding text is kept. For example, ("%ProgramFiles%\A", "%programfiles%",
        /// "%X%") gives "%X%\A".
        /// </summary>
        private static string ReplaceOnceCaseInsensitive(string Original, string Replace, string With) {
            int i = Original.ToLower().IndexOf(Replace.ToLower());
            if (i < 0)
                return Original;
            else
                return Original.Substring(0, i) + With + Original.Substring(i + Replace.Length);
        }

        /// <summary>
        /// The public form always allows the Program Files fallback search.
        /// </summary>
        public static string ResolvePath(string Path) {
            return ResolvePath(Path, true);
        }

        /// <summary>
        /// Resolves a file with relative path
        /// </summary>
        /// <param name="Path">The path to resolve</param>
        /// <returns></returns>
        private static string ResolvePath(string Path, bool AllowResolveX64) {
            // Empty input stays empty. Text containing "://" is returned untouched, before any
            // expansion.
            if (Path == "")
                return "";
            if (Path.Contains("://")) //Can't resolve URLs, so just bail out.
                return Path;

            // This search runs only when the path, used as given, exists neither as a file nor as
            // a folder, and its text names %programfiles or %commonprogramfiles. The second test
            // also matches the (x86) forms.
            if (AllowResolveX64 && !File.Exists(Path) && !Directory.Exists(Path)) //Check both Program Files and Program Files (x86) always
            {
                if (Path.ToLower().Contains("%programfiles") || Path.ToLower().Contains("%commonprogramfiles")) {
                    string filepath = System.Environment.ExpandEnvironmentVariables(Path);
                    if (!File.Exists(filepath) && !Directory.Exists(filepath)) {
                        // Each swap below runs only while result is still empty, so the order of
                        // the blocks sets priority and the first existing candidate wins. A token
                        // that does not match leaves the text unchanged, so its candidate is the
                        // same missing path. For example, %ProgramFiles%\App\a.exe that is missing
                        // is next tried as %programfiles(x86)%\App\a.exe.
                        string result = "";

                        if (result == "") {
                            string text = ReplaceOnceCaseInsensitive(Path, "%programfiles%", "%programfiles(x86)%");
                            string filetext = System.Environment.ExpandEnvironmentVariables(text);
                            if (File.Exists(filetext) || Directory.Exists(filetext))
                                result = filetext;
                        }

                        if (result == "") {
                            string text = ReplaceOnceCaseInsensitive(Path, "%programfiles(x86)%", "%programfiles%");
                            string filetext = System.Environment.ExpandEnvironmentVariables(text);
                            if (File.Exists(filetext) || Directory.Exists(filetext))
                                result = filetext;
                        }

                        if (result == "") {
                            string text = ReplaceOnceCaseInsensitive(Path, "%programfiles%", "%programW6432%");
                            string filetext = System.Environment.ExpandEnvironmentVariables(text);
                            if (File.Exists(filetext) || Directory.Exists(filetext))
                                result = filetext;
                        }

                        if (result == "") {
                            string text = ReplaceOnceCaseInsensitive(Path, "%programW6432%", "%programfiles%");
                            string filetext = System.Environment.ExpandEnvironmentVariables(text);
                            if (File.Exists(filetext) || Directory.Exists(filetext))
                                result = filetext;
                        }

                        if (result == "") {
                            string text = ReplaceOnceCaseInsensitive(Path, "%commonprogramfiles%", "%commonprogramfiles(x86)%");
                            string filetext = System.Environment.ExpandEnvironmentVariables(text);
                            if (File.Exists(filetext) || Directory.Exists(filetext))
                                result = filetext;
                        }

                        if (result == "") {
                            string text = ReplaceOnceCaseInsensitive(Path, "%commonprogramfiles(x86)%", "%commonprogramfiles%");
                            string filetext = System.Environment.ExpandEnvironmentVariables(text);
                            if (File.Exists(filetext) || Directory.Exists(filetext))
                                result = filetext;
                        }

                        // Path now holds the already expanded, existing candidate. When nothing is
                        // found, the original text goes on to the steps below.
                        if (result != "")
                            Path = result;
                    }
                }
            }

            // A literal C:\ProgramData\ is turned back into a token, case-insensitively, so the
            // next step can remap it on older systems.
            Path = ReplaceI(Path, "C:\\ProgramData\\", "%PROGRAMDATA%\\");

            if (!Utils.IsVistaOrBetter()) //replace programdata with application data
            {
                if (Path.ToLower().Contains("%PROGRAMDATA%".ToLower()))
                    Path = ReplaceI(Path, "%PROGRAMDATA%", "%ALLUSERSPROFILE%\\Application Data");
            }
            Path = System.Environment.ExpandEnvironmentVariables(Path);
            // %DOCKDIR% is not a real environment variable, so the expansion above leaves it in
            // place and it is replaced here with the dock's folder.
            Path = ReplaceI(Path, "%DOCKDIR%", Utils.CurrentFolder);

            // An existing file given by drive letter or UNC path is returned as it is. Folders,
            // relative names and missing files go on to the native resolver.
            if (Path.Contains(":") || Path.StartsWith("\\\\")) //we have an absolute path
            {
                if (File.Exists(Path))
                    return Path;
            }

            StringBuilder sb = new StringBuilder(4000);
            // Handles bare names such as notepad.exe. If the resolver finds nothing, the builder
            // stays empty and the fallback below applies.
            AdvancedResolveFile(Path, sb);
            string pathout = sb.ToString();

            // In 64-bit mode, an iexplore.exe found under the native Program Files folder is
            // swapped for the copy under Program Files (x86), but only if that copy exists.
            if (Utils.Is64BitMode() && pathout.ToLower().Contains("iexplore.exe") && File.Exists(pathout)) //fix for users adding internet explorer from X86 to Native
            {
                string pathNew = ReplaceOnceCaseInsensitive(pathout, System.Environment.ExpandEnvironmentVariables("%programfiles%"),
                    System.Environment.ExpandEnvironmentVariables("%programfiles(x86)%"));

                if (File.Exists(pathNew))
                    pathout = pathNew;
            }

            // Normalizes an existing file or folder to its full path. A name that is not found is
            // left as the resolver returned it.
            if (File.Exists(pathout))
                pathout = new FileInfo(pathout).FullName;
            else if (Directory.Exists(pathout))
                pathout = new DirectoryInfo(pathout).FullName;

            if (pathout == "") //fall back to the unresolved path
                pathout = Path;

            return pathout;
        }

        /// <summary>
        /// Replaces every non-overlapping match, case-insensitively, scanning left to right. For
        /// example, ReplaceI("a%Dockdir%b", "%DOCKDIR%", "X") gives "aXb". Empty input or an empty
        /// search string returns the input unchanged.
        /// </summary>
        public static string ReplaceI(string String, string SubStringOld, string SubStringNew) {
            if (String == "" || SubStringOld == "")
                return String;

            var StringLower = String.ToLower();
            var OldStringLower = SubStringOld.ToLower();

            if (!StringLower.Contains(OldStringLower))
                return String;

            // The capacity is only an initial size; the builder grows if more replacements are
            // made.
            StringBuilder sb = new StringBuilder(String.Length + (SubStringNew.Length * 2) + 100);

            int StringLength = String.Length;
            int OldStringLength = SubStringOld.Length;

            var ii = 0;

            for (int i = 0; i < StringLength; i++) {
                // ii counts how many characters match at position i. The loop stops early at a
                // mismatch or at the end of the string, so ii equals OldStringLength only on a
                // full match.
                for (ii = 0; i + ii < StringLength && ii < OldStringLength; ii++) {
                    if (StringLower[i + ii] != OldStringLower[ii])
                        break;
                }

                if (ii == OldStringLength) {
                    // The - 1 offsets the loop's own i++, so scanning resumes just after the
                    // match.
                    i = i + OldStringLength - 1;
                    sb.Append(SubStringNew);
                } else {
                    sb.Append(String[i]);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Makes a path generic by checking for Environment Variables and Paths
        /// </summary>
        /// <param name="Path"></param>
        /// <returns></returns>
        public static string GenericizePath(string Path) {
            // Expands existing tokens first, so every comparison below works on real absolute
            // text, even when the input was already partly generic.
            if (Path == "")
                return "";

            Path = System.Environment.ExpandEnvironmentVariables(Path); //resolve current environment variables
            Path = ReplaceI(Path, "%DOCKDIR%", Utils.CurrentFolder);

            // When the bare file name resolves back to this same path, ignoring case, only the
            // name is returned. For example, C:\Windows\notepad.exe becomes notepad.exe if
            // ResolvePath("notepad.exe") yields exactly that path.
            if (Path.Contains("\\") && Path.LastIndexOf('\\') > 0) {
                string filename = Path.Substring(Path.LastIndexOf('\\') + 1);
                string resolved = ResolvePath(filename);
                if (resolved.ToLower() == Path.ToLower())
                    return filename;
            }

            // The dock folder is tokenized before the environment variables. A shorter variable
            // whose value is a prefix of the dock folder can then no longer claim that part of the
            // path.
            Path = ReplaceI(Path, Utils.CurrentFolder, "%DOCKDIR%");

            var VariableNames = new System.Collections.Generic.List<string>();
            var VariableValues = new System.Collections.Generic.List<string>();

            // Keeps only variables whose value is a single absolute drive path that exists: no
            // ';', at least three characters, and ':' as the second character. Any value that
            // makes these checks throw is skipped.
            foreach (System.Collections.DictionaryEntry EnvVar in Environment.GetEnvironmentVariables()) {
                var EnvVarKey = (string)EnvVar.Key;
                var EnvVarValue = (string)EnvVar.Value;
                try {
                    if (EnvVarValue.Contains(";") || EnvVarValue.Length < 3 || EnvVarValue[1] != ':') continue; //not a simple path
                    if (!File.Exists(EnvVarValue) && !Directory.Exists(EnvVarValue)) continue; //Not a valid path
                } catch { continue; }

                // Insertion keeps the list sorted from longest value to shortest. i counts the
                // leading entries longer than the new value, so a value of equal length goes
                // before the existing ones. With APPDATA set to C:\Users\a\AppData\Roaming and
                // USERPROFILE set to C:\Users\a, APPDATA is applied first, giving %APPDATA%\x
                // rather than %USERPROFILE%\AppData\Roaming\x.
                int i = 0;
                foreach (var val in VariableValues) {
                    if (EnvVarValue.Length < val.Length) //longest to smallest paths, changes order, smallest would be affected otherwise
                        i++;
                    else
                        break;
                }

                VariableNames.Insert(i, EnvVarKey);
                VariableValues.Insert(i, EnvVarValue);
            }

            for (int i = 0; i < VariableNames.Count; i++) {
                var EnvVarKey = VariableNames[i];
                var EnvVarValue = VariableValues[i];
                var ResolveValue = EnvVarValue.ToLower();
                var ResolveTarget = Path.ToLower();

                // Matches on lowercase text but rebuilds from the original Path, so the text
                // outside the match keeps its case. The variable name is inserted in upper case.
                while (ResolveTarget.Contains(ResolveValue)) {
                    int loc = ResolveTarget.IndexOf(ResolveValue);
                    var Sb = "";
                    if (loc > 0)
                        Sb += Path.Substring(0, loc);
                    Sb += "%";
                    Sb += EnvVarKey.ToUpper();
                    Sb += "%";
                    // The tail is appended only when the match does not reach the end of the path.
                    if (loc + EnvVarValue.Length < Path.Length)
                        Sb += Path.Substring(loc + EnvVarValue.Length);

                    Path = Sb;

                    ResolveTarget = Path.ToLower();

                    if (EnvVarKey.ToLower().Contains(EnvVarValue.ToLower())) //the inserted variable name holds the value itself, stop to avoid endless replacing
                        break;
                }
            }

            return Path;
        }

    }
}
