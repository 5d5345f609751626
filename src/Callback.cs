// The Messenger bus's listener delegates, one per argument count (Messenger.cs and Messenger.OneArgument.cs to Messenger.SixArguments.cs).
// Every argument is passed by ref, so each listener sees the changes made by the ones before it and
// the broadcaster sees them all afterwards: a broadcast can also be a query.
public delegate void Callback();
public delegate void Callback<T1>(ref T1 arg1);
public delegate void Callback<T1, T2>(ref T1 arg1, ref T2 arg2);
public delegate void Callback<T1, T2, T3>(ref T1 arg1, ref T2 arg2, ref T3 arg3);
public delegate void Callback<T1, T2, T3, T4>(ref T1 arg1, ref T2 arg2, ref T3 arg3, ref T4 arg4);
public delegate void Callback<T1, T2, T3, T4, T5>(ref T1 arg1, ref T2 arg2, ref T3 arg3, ref T4 arg4, ref T5 arg5);
public delegate void Callback<T1, T2, T3, T4, T5, T6>(ref T1 arg1, ref T2 arg2, ref T3 arg3, ref T4 arg4, ref T5 arg5, ref T6 arg6);
