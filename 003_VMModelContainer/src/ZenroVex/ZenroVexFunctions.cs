/*
 * Tests whether a 3D line segment hits a box, and supplies a few UI and timing helpers used around
 * a conversion step. LineIntersectBox first rejects segments that lie wholly beyond one side of
 * the box. It then accepts a start point that is already inside. Otherwise it asks GetIntersection
 * where the segment crosses each face plane and checks that point against the face through
 * IsInsideBox and InBox. Small internal wrappers route vector math, settings access, dialog
 * display, folder lookup and string store reads through separate calls, and no state is kept
 * between calls.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Media.Media3D;
using System.Diagnostics;

namespace ZenroVex {
    public class ZenroVexFunctions {

        // static method to check if hit = Segment X Box intersection

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool LineIntersectBox(Point3D B1, Point3D B2, Point3D L1, Point3D L2, ref Point3D Hit) {

            // B1 must be the minimum corner and B2 the maximum corner. When both endpoints lie
            // beyond the same face plane, the segment cannot reach the box. Endpoints exactly on a
            // plane are not rejected here.
            if (L2.X < B1.X && L1.X < B1.X) return false;
            if (L2.X > B2.X && L1.X > B2.X) return false;
            if (L2.Y < B1.Y && L1.Y < B1.Y) return false;
            if (L2.Y > B2.Y && L1.Y > B2.Y) return false;
            if (L2.Z < B1.Z && L1.Z < B1.Z) return false;
            if (L2.Z > B2.Z && L1.Z > B2.Z) return false;

            // The comparisons are strict, so a start point lying on a face counts as outside and
            // goes on to the face tests.
            if (L1.X > B1.X && L1.X < B2.X &&
                L1.Y > B1.Y && L1.Y < B2.Y &&
                L1.Z > B1.Z && L1.Z < B2.Z) {
                Hit = L1;
                return true;
            }

            // Faces are tried in the order min X, min Y, min Z, max X, max Y, max Z. The first
            // face that passes leaves its point in Hit and ends the search. On a false result, Hit
            // may still hold a crossing that failed its face test.
            if ((GetIntersection(L1.X - B1.X, L2.X - B1.X, L1, L2, ref Hit) && IsInsideBox(Hit, B1, B2, 1)) || 
                (GetIntersection(L1.Y - B1.Y, L2.Y - B1.Y, L1, L2, ref Hit) && IsInsideBox(Hit, B1, B2, 2)) ||
                (GetIntersection(L1.Z - B1.Z, L2.Z - B1.Z, L1, L2, ref Hit) && IsInsideBox(Hit, B1, B2, 3)) ||
                (GetIntersection(L1.X - B2.X, L2.X - B2.X, L1, L2, ref Hit) && IsInsideBox(Hit, B1, B2, 1)) ||
                (GetIntersection(L1.Y - B2.Y, L2.Y - B2.Y, L1, L2, ref Hit) && IsInsideBox(Hit, B1, B2, 2)) ||
                (GetIntersection(L1.Z - B2.Z, L2.Z - B2.Z, L1, L2, ref Hit) && IsInsideBox(Hit, B1, B2, 3))) return true;

            return false;
        } // LineIntersectbox

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool GetIntersection(double startDistance, double endDistance, Point3D start, Point3D end, ref Point3D hit) {
            // A negative product means the endpoints sit on opposite sides of the plane. A zero
            // product, where an endpoint lies exactly on the plane, counts as no crossing.
            if ((startDistance * endDistance) >= 0.0f) return false;

            if (startDistance == endDistance) return false;
            // Interpolates along the segment at t = -d1 / (d2 - d1). With distances -2 and 6, t =
            // 2 / 8 = 0.25, so hit = start + 0.25 * (end - start).
            hit = Add(start, Scale(Subtract(end, start), -startDistance / (endDistance - startDistance)));

            return true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool InBox(Point3D Hit, Point3D B1, Point3D B2, int Axis) {
            // Axis names the face's normal: 1 checks Y and Z, 2 checks X and Z, and 3 checks X and
            // Y, each strictly between the corners. Any other Axis value returns false.
            if (Axis == 1 && Hit.Z > B1.Z && Hit.Z < B2.Z && Hit.Y > B1.Y && Hit.Y < B2.Y) return true;
            if (Axis == 2 && Hit.Z > B1.Z && Hit.Z < B2.Z && Hit.X > B1.X && Hit.X < B2.X) return true;
            if (Axis == 3 && Hit.X > B1.X && Hit.X < B2.X && Hit.Y > B1.Y && Hit.Y < B2.Y) return true;
            return false;
        } // InBox

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool showSettingDialogAtConvert() {

            // Returns true without showing anything when the common settings flag is set, so the
            // caller goes on as if the dialog had been accepted.
            if (GetDontShowAtConvert(GetCommonSettings())) {
                 // user does not want the dialog
                return true;
            }

            System.Windows.Forms.DialogResult returnResult = default(System.Windows.Forms.DialogResult);

            // The using block disposes the dialog once its modal display returns.
            using (UserInterface.ProductSettingsDialog settingsDialog = new UserInterface.ProductSettingsDialog()) {
                returnResult = ShowSettingsDialog(settingsDialog);
            }
            // Cancel and Abort both report false; every other result, including OK, lets the
            // conversion go on.
            if (returnResult == System.Windows.Forms.DialogResult.Cancel) {
                // User has clicked cancel button
                return false;
            }
            if (returnResult == System.Windows.Forms.DialogResult.Abort) {
                return false;
            }
            return true;
        } // showSettingDialogAtConvert()

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool DebugFilePathTimer() {
            // The path is the full name of the common desktop folder's parent with stored string 0
            // appended by plain concatenation, with no separator added. The method reports whether
            // a file exists at that path.
            if (FileExists(ConcatStrings(GetFullName(GetParentDirectory(new System.IO.DirectoryInfo((string)GetFolderPath(System.Environment.SpecialFolder.CommonDesktopDirectory)))), GetResourceString(0)))) {
                return true;
            }
            return false;
        }// DebugFilePathTimer()

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ShowExportTime(Stopwatch stopwatch) {
            // Stops the stopwatch first so the reported Elapsed value is final. The message joins
            // stored string 56 with the elapsed TimeSpan's default text and uses stored string 86
            // as its caption.
            StopTimer(stopwatch);
            ShowMessage(ConcatObjects(GetResourceString(56), (object)GetElapsed(stopwatch)), GetResourceString(86));
        } // ShowExportTime ()

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool IsInsideBox(Point3D Hit, Point3D B1, Point3D B2, int Axis) {
            return InBox(Hit, B1, B2, Axis);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static Vector3D Subtract(Point3D first, Point3D second) {
            // Subtracting two points yields the vector from second to first.
            return first - second;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static Vector3D Scale(Vector3D vector, double factor) {
            return vector * factor;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static Point3D Add(Point3D point, Vector3D vector) {
            return point + vector;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetCommonSettings() {
            // The settings are returned as object. GetDontShowAtConvert casts them back to
            // CommonSettings, so any other type here would throw InvalidCastException.
            return ProductSettings.CommonSettings.getSettings;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool GetDontShowAtConvert(object settings) {
            return ((ProductSettings.CommonSettings)settings).CheckBoxDontShowAtConvert;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static System.Windows.Forms.DialogResult ShowSettingsDialog(object dialog) {
            // ShowDialog blocks until the form closes, then returns the button result.
            return ((System.Windows.Forms.Form)dialog).ShowDialog();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetFolderPath(System.Environment.SpecialFolder folder) {
            return System.Environment.GetFolderPath(folder);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetParentDirectory(object directory) {
            return ((System.IO.DirectoryInfo)directory).Parent;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetFullName(object info) {
            return ((System.IO.FileSystemInfo)info).FullName;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetResourceString(int index) {
            return EncodedStrings.StringStore.GetString(index);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object ConcatStrings(object first, object second) {
            return string.Concat((string)first, (string)second);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool FileExists(object path) {
            return System.IO.File.Exists((string)path);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void StopTimer(object stopwatch) {
            ((Stopwatch)stopwatch).Stop();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static TimeSpan GetElapsed(object stopwatch) {
            return ((Stopwatch)stopwatch).Elapsed;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object ConcatObjects(object first, object second) {
            // string.Concat on objects calls ToString on each and treats null as empty, which is
            // how the TimeSpan becomes text.
            return string.Concat(first, second);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static System.Windows.Forms.DialogResult ShowMessage(object text, object caption) {
            return (System.Windows.Forms.MessageBox.Show((string)text, (string)caption));
        }
    }
}
