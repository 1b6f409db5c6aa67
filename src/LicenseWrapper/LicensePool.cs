/*
 * Keeps the dongle's licence entries and a seat table keyed by client id and licence type, each
 * stamped with its last request time. A request claims or renews a seat while the entry exists,
 * hasn't expired and has room. CleanUpTimedOutSeats is the only place seats are freed: it drops
 * those not renewed within the timeout. Upgrade packages replace the dongle's entries in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Utilities;

namespace LicenseWrapper
{
	public class LicensePool : ILicensePool
	{
		private static readonly TimeSpan DefaultSeatTimeout = TimeSpan.FromMinutes(5);

		private readonly Dongle _dongle;
		private readonly TimeSpan _seatTimeout;

		// When each client last claimed or renewed its seat of a licence type.
		private readonly Dictionary<(string Uid, ushort LicenseTypeId), DateTime> _seats = new Dictionary<(string Uid, ushort LicenseTypeId), DateTime>();

		public LicensePool(Dongle dongle, TimeSpan? seatTimeout = null)
		{
			_dongle = dongle;
			_seatTimeout = seatTimeout ?? DefaultSeatTimeout;
		}

		public string SerialNumber => _dongle.SerialNumber;

		public List<LicenseEntry> LicenseEntryList => _dongle.LicenseEntries;

		public ERequestResult RequestLicense(string uid, byte licenseTypeId)
		{
			var entry = EntryOfType(licenseTypeId);
			if (entry == null)
			{
				return ERequestResult.NoLicenseOfType;
			}
			if (IsLicenseEntryExpired(entry))
			{
				return ERequestResult.LicenseExpired;
			}
			var seat = (uid, entry.LicenseTypeId);
			// A client already holding a seat of this type always renews it, even when none are
			// free; with one seat held by "a", "a" gets Ok and "b" NoSeatAvailable.
			if (!_seats.ContainsKey(seat) && NumAvailableLicensesForEntry(entry) == 0)
			{
				return ERequestResult.NoSeatAvailable;
			}
			_seats[seat] = DateTime.Now;
			return ERequestResult.Ok;
		}

		public void CleanUpTimedOutSeats()
		{
			// A seat goes only when strictly more than the timeout has passed, e.g. 5 min 1 s with
			// the default.
			foreach (var seat in _seats.Where(s => DateTime.Now - s.Value > _seatTimeout).ToList())
			{
				_seats.Remove(seat.Key);
			}
		}

		public ushort NumAvailableLicensesForEntry(LicenseEntry entry)
		{
			var claimed = _seats.Keys.Count(s => s.LicenseTypeId == entry.LicenseTypeId);
			// Claims are counted for the type across all clients; Math.Max keeps the result at 0
			// when claims exceed seats, e.g. 2 seats and 3 claims, instead of a wrapped ushort.
			return (ushort)Math.Max(0, entry.NumberOfSeats - claimed);
		}

		public ushort NumAvailableLicensesForType(byte licenseTypeId)
		{
			var entry = EntryOfType(licenseTypeId);
			return entry == null ? (ushort)0 : NumAvailableLicensesForEntry(entry);
		}

		public bool IsLicenseEntryExpired(LicenseEntry entry)
		{
			// Compares dates only, so an entry expiring today is still valid and one that expired
			// yesterday is not.
			return entry.ExpirationDate.Date < DateTime.Today;
		}

		public string UpgradeLicenses(byte[] licensePackage)
		{
			var entries = ReadEntries(licensePackage);
			// ReadEntries runs before Clear, so a package that fails to parse throws and leaves
			// the old entries; seats already claimed stay in the table.
			LicenseEntryList.Clear();
			LicenseEntryList.AddRange(entries);
			return "OK";
		}

		public bool AreThereAnyLicenseChanges(string encryptedPackage)
		{
			var entries = ReadEntries(HexEncoder.DecryptAndDecode(encryptedPackage));
			// Entries are compared in order, so the same entries in another order count as a
			// change.
			return !entries.Select(EntryValues).SequenceEqual(LicenseEntryList.Select(EntryValues));
		}

		private LicenseEntry EntryOfType(byte licenseTypeId)
		{
			return LicenseEntryList.FirstOrDefault(e => e.LicenseTypeId == licenseTypeId);
		}

		private static (ushort, ushort, DateTime) EntryValues(LicenseEntry entry)
		{
			return (entry.LicenseTypeId, entry.NumberOfSeats, entry.ExpirationDate);
		}

		// A package holds 8 bytes per licence entry: its type id, number of seats and expiry year
		// (little-endian ushorts), then the expiry month and day.
		private static List<LicenseEntry> ReadEntries(byte[] licensePackage)
		{
			var entries = new List<LicenseEntry>();
			using (var reader = new BinaryReader(new MemoryStream(licensePackage)))
			{
				// A length that is not a multiple of 8 makes the last read throw
				// EndOfStreamException, and an invalid month or day makes DateTime throw; e.g.
				// bytes 03 00 02 00 begin type 3 with 2 seats.
				while (reader.BaseStream.Position < licensePackage.Length)
				{
					entries.Add(new LicenseEntry(reader.ReadUInt16(), reader.ReadUInt16(),
						new DateTime(reader.ReadUInt16(), reader.ReadByte(), reader.ReadByte())));
				}
			}
			return entries;
		}
	}
}
