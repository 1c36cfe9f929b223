/* Stand-in for the device's JNI library "jni" (not the real one): the calls the game makes to
   attach its threads to the Java VM, answering JNI_OK. */
int AttachCurrentThread(void) { return 0; }
int AttachCurrentThreadAsDaemon(void) { return 0; }
int DestroyJavaVM(void) { return 0; }
int DetachCurrentThread(void) { return 0; }
int GetEnv(int version) { return 0; }
