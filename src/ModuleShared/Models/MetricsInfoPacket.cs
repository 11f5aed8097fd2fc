/*
 * Defines a metrics snapshot for one instance and the signed binary frame used to send it.
 * GetBytes serializes the packet to compact JSON, signs those bytes with HMAC-SHA256 under a
 * shared key, and writes the marker "AMP64", an Int32 signature length, the signature, an Int32
 * JSON length and the JSON. Parse reads that frame back and looks up the key for the instance ID
 * found inside the JSON. It returns null instead of throwing for short, malformed or unverified
 * input. Packets and metric entries compare by value, so two snapshots with the same readings are
 * equal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace ModuleShared;

public class MetricInfo : IEquatable<MetricInfo>
{
    public int RawValue { get; set; }
    public int MaxValue { get; set; }
    /// <summary>
    /// Clamped to 0..100: RawValue 30 of MaxValue 120 gives 30/120*100 = 25, RawValue 150 of 100
    /// gives 100, and a zero or negative value or maximum gives 0.
    /// </summary>
    public int Percent => RawValue <= 0 || MaxValue <= 0 ? 0 : MaxValue <= RawValue ? 100 : (int)((float)RawValue / MaxValue * 100);
    public string Units { get; set; } = "";
    public string Color { get; set; }
    public string Color2 { get; set; }
    public string Color3 { get; set; }
    public string ShortName { get; set; }

    public override bool Equals(object obj)
    {
        return obj is MetricInfo m && Equals(m);
    }

    /// <summary>
    /// ShortName and the derived Percent are not part of the comparison.
    /// </summary>
    public bool Equals(MetricInfo other)
    {
        return RawValue == other.RawValue &&
               MaxValue == other.MaxValue &&
               Units == other.Units &&
               Color == other.Color &&
               Color2 == other.Color2 &&
               Color3 == other.Color3;
    }

    public override int GetHashCode()
    {
        // Combines exactly the fields Equals compares, so equal entries hash alike.
        var hashCode = -1043886837;
        hashCode = hashCode * -1521134295 + RawValue.GetHashCode();
        hashCode = hashCode * -1521134295 + MaxValue.GetHashCode();
        hashCode = hashCode * -1521134295 + (Units?.GetHashCode() ?? 0);
        hashCode = hashCode * -1521134295 + (Color?.GetHashCode() ?? 0);
        hashCode = hashCode * -1521134295 + (Color2?.GetHashCode() ?? 0);
        hashCode = hashCode * -1521134295 + (Color3?.GetHashCode() ?? 0);
        return hashCode;
    }
}

public class MetricsInfoPacket : IEquatable<MetricsInfoPacket>
{
    public Guid InstanceID { get; set; }
    public IDictionary<string, MetricInfo> Metrics { get; set; }
    /// <summary>
    /// Get-only, so it is set only through the constructor, which JSON deserialization also uses
    /// because there is no parameterless constructor.
    /// </summary>
    public SimpleTimespan Uptime { get; }
    public ApplicationState State { get; set; }

    // Allows packets without the HMAC header to be parsed as plain JSON
    public static bool AllowLegacyPacketParsing = false;

    /// <summary>
    /// Null and default-valued members are left out of the signed JSON, and missing members are
    /// filled with defaults when read back.
    /// </summary>
    private static readonly JsonSerializerSettings FormatterSettings = new()
    {
        NullValueHandling = NullValueHandling.Ignore,
        DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate
    };

    public byte[] GetBytes(string HMACKey)
    {
        var messageBytes = Encoding.UTF8.GetBytes(
            JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.None, FormatterSettings)
        );
        // The signature covers only the JSON bytes, not the marker or length fields.
        var hmac = GenerateHmac(messageBytes, HMACKey);

        using var mem = new MemoryStream();
        using var writer = new BinaryWriter(mem);
        // BinaryWriter writes byte arrays without a length prefix and ints as four little-endian
        // bytes, so a 200-byte JSON body with a 32-byte signature gives 5 + 4 + 32 + 4 + 200 = 245
        // bytes.
        writer.Write(Encoding.ASCII.GetBytes("AMP64"));
        writer.Write(hmac.Length);
        writer.Write(hmac);
        writer.Write(messageBytes.Length);
        writer.Write(messageBytes);
        writer.Flush();

        return mem.ToArray();
    }

    public MetricsInfoPacket(Guid InstanceID, ApplicationState State, IDictionary<string, MetricInfo> Metrics,
        SimpleTimespan Uptime)
    {
        this.InstanceID = InstanceID;
        this.State = State;
        this.Metrics = Metrics;
        this.Uptime = Uptime;
    }

    public static byte[] GenerateHmac(byte[] messageBytes, string secretKey)
    {
        // The key is encoded as ASCII, so sender and receiver must supply identical key strings;
        // non-ASCII characters become '?'.
        using var hmac = new HMACSHA256(new ASCIIEncoding().GetBytes(secretKey));
        return hmac.ComputeHash(messageBytes);
    }

    public static bool ValidateHmac(byte[] receivedMessage, byte[] receivedHmacSignature, string secretKey) =>
        GenerateHmac(receivedMessage, secretKey).SequenceEqual(receivedHmacSignature);

    public static MetricsInfoPacket Parse(byte[] packet, Func<Guid, string> HMAKKeySource)
    {
        try
        {
            // Buffers under 32 bytes are rejected before any reading.
            if (packet.Length < 32)
            {
                return null;
            }

            using var mem = new MemoryStream(packet);
            using var reader = new BinaryReader(mem);
            var magic = reader.ReadBytes(5);
            if (Encoding.ASCII.GetString(magic) != "AMP64")
            {
                // Without the marker, the whole buffer is read as UTF-8 JSON when legacy parsing
                // is on, with no signature check.
                return AllowLegacyPacketParsing ? JsonConvert.DeserializeObject<MetricsInfoPacket>(Encoding.UTF8.GetString(packet)) : null;
            }

            var hmacLength = reader.ReadInt32();
            // Both lengths come from the packet itself; a truncated buffer yields fewer bytes,
            // which then fail signature validation or JSON parsing.
            var hmac = reader.ReadBytes(hmacLength);
            var jsonLength = reader.ReadInt32();
            var jsonData = reader.ReadBytes(jsonLength);
            // The JSON must be read before verification because the key is chosen by the
            // InstanceID inside it.
            var metricsPacket = JsonConvert.DeserializeObject<MetricsInfoPacket>(Encoding.UTF8.GetString(jsonData));
            // A null key source returns the packet without checking its signature.
            if (HMAKKeySource == null)
            {
                return metricsPacket;
            }

            var psk = HMAKKeySource(metricsPacket.InstanceID);
            if (psk == null)
            {
                // An instance the key source does not know, signalled by a null key, is rejected.
                return null;
            }

            return ValidateHmac(jsonData, hmac, psk) ? metricsPacket : null;
        }
        catch
        {
            return null;
        }
    }

    public override bool Equals(object obj)
    {
        return obj is MetricsInfoPacket m && Equals(m);
    }

    public override int GetHashCode()
    {
        // Start with the hash code of InstanceID and State
        var hashCode = InstanceID.GetHashCode();
        // Uptime is hashed through SimpleTimespan's value-based hash, matching the == used in
        // Equals.
        hashCode = (hashCode * 397) ^ State.GetHashCode();
        hashCode = (hashCode * 397) ^ Uptime.GetHashCode();

        // XOR the hash codes of each key-value pair
        if (Metrics != null)
        {
            foreach (var pair in Metrics)
            {
                // XOR is order-independent, so dictionaries holding the same pairs in a different
                // enumeration order hash alike, consistent with the key-lookup comparison in
                // Equals.
                hashCode ^= HashCode.Combine(pair.Key, pair.Value);
            }
        }

        return hashCode;
    }

    public bool Equals(MetricsInfoPacket other)
    {
        if (other == null)
        {
            return false;
        }
        // Check for reference equality
        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // Compare properties other than Metrics
        if (!(InstanceID == other.InstanceID && State == other.State && Uptime == other.Uptime && Metrics?.Count == other.Metrics?.Count))
        {
            return false;
        }

        // Compare Metrics dictionaries
        foreach (var kvp in Metrics ?? new Dictionary<string, MetricInfo>())
        {
            if (!other.Metrics.TryGetValue(kvp.Key, out var otherValue) || !kvp.Value.Equals(otherValue))
            {
                return false;
            }
        }

        return true;
    }
}
