/*
 * Describes CPU topology and identity as a serializable value type with value equality. Totals
 * multiply per-socket counts by the socket count: 2 sockets of 8 cores and 16 threads give 16
 * cores and 32 threads. Equality and hashing compare sockets, cores, threads and model name, but
 * not vendor.
 */
using System;
using System.Collections.Generic;

namespace ModuleShared;

[Serializable]
public struct ProcessorInfo : IEquatable<ProcessorInfo>
{
    public int Sockets;
    public int Cores;
    public int Threads;
    public string Vendor;
    public string ModelName;

    public int TotalCores => Sockets * Cores;
    public int TotalThreads => Sockets * Threads;

    public override bool Equals(object obj)
    {
        if (obj is ProcessorInfo otherProcInfo)
        {
            return Equals(otherProcInfo);
        }
        return false;
    }

    public bool Equals(ProcessorInfo other)
    {
        return Sockets == other.Sockets && Cores == other.Cores && Threads == other.Threads && ModelName == other.ModelName;
    }

    public override int GetHashCode()
    {
        var hashCode = -663480221;
        hashCode = hashCode * -1521134295 + Sockets.GetHashCode();
        hashCode = hashCode * -1521134295 + Cores.GetHashCode();
        hashCode = hashCode * -1521134295 + Threads.GetHashCode();
        // The default string comparer gives a null ModelName a hash of 0 without throwing.
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ModelName);
        return hashCode;
    }

    public static bool operator ==(ProcessorInfo left, ProcessorInfo right)
    {
        // Being a struct, neither side can be null, so the operator just delegates to Equals.
        return left.Equals(right);
    }

    public static bool operator !=(ProcessorInfo left, ProcessorInfo right)
    {
        return !(left == right);
    }
}
