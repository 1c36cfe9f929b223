/*
 * Declares native entry points from the jni library, each returning an int, for thread attach and
 * detach, VM destruction and environment lookup.
 */
using System.Runtime.InteropServices;
public class JavaVM
{

    [DllImport("jni")]
    public static extern int AttachCurrentThread();

    [DllImport("jni")]
    public static extern int AttachCurrentThreadAsDaemon();

    [DllImport("jni")]
    public static extern int DestroyJavaVM();

    [DllImport("jni")]
    public static extern int DetachCurrentThread();

    [DllImport("jni")]
    public static extern int GetEnv(int version);
	
}
