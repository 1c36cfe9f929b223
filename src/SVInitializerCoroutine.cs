/*
 * Delegate returning an IEnumerator, usable as a Unity coroutine for initialization.
 */
using System.Collections;

public delegate IEnumerator SVInitializerCoroutine();
