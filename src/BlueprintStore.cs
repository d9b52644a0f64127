/*
 * Keeps a saved library of named building blueprints and moves piece data between it, the copy
 * clipboard in Release250, and standalone files. The library lives in one static field. Ensure
 * loads it lazily, and each public operation that changes it calls SaveDisk before reporting.
 * SaveDisk writes to a temporary file and then swaps it in. Saving converts copied pieces to DTOs,
 * and loading converts them back, repairing rotation and scale. Imports try PlanBuild text, then a
 * single JSON record, then a whole library. Each accepted record goes through UpsertImported,
 * which applies the name, piece and library limits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace ValheimAdminMenu
{
    internal static class BlueprintStore
    {
        /// <summary>
        /// Null means the library has not been loaded yet, or the last load failed, so the next
        /// Ensure call reads the file again.
        /// </summary>
        private static BlueprintLibrary store;
        private const int MaxNameLen = 64;
        private const int MaxBlueprints = 100;
        private const int MaxPiecesPerBlueprint = 25000;
        /// <summary>
        /// 8 MiB, which is 8,388,608 bytes. It is checked against the file length before any text
        /// is read.
        /// </summary>
        private const long MaxImportBytes = 8L * 1024 * 1024;

        internal static string LibraryPath => AppPaths.BlueprintsPath;
        internal static string ExportDir => AppPaths.BlueprintsDir;

        /// <summary>
        /// After a successful read, a null list becomes an empty one and every record's pieceCount
        /// is recomputed from its array. A version of zero or less becomes 1.
        /// </summary>
        private static void Ensure()
        {
            if (store != null) return;
            // Assigned before the try so a missing file leaves an empty library instead of null.
            store = new BlueprintLibrary();
            // A missing library file gives an empty library. An unreadable one is an error and is
            // read again on the next call, so no save replaces a file that could not be read.
            try
            {
                if (File.Exists(LibraryPath))
                    store = BlueprintJson.ParseLibrary(File.ReadAllText(LibraryPath)) ?? throw new InvalidDataException("it is not a JSON object.");
            }
            catch (Exception e)
            {
                store = null;
                throw new IOException("Blueprint library " + LibraryPath + " could not be read: " + e.Message);
            }
            if (store.blueprints == null) store.blueprints = new List<BlueprintRecord>();
            foreach (var b in store.blueprints) NormalizePieces(b);
            store.version = Math.Max(1, store.version);
        }

        /// <summary>
        /// Ensure runs first, so a library that cannot be read throws here and nothing is written.
        /// Counts are recomputed so the file always matches the arrays.
        /// </summary>
        private static void SaveDisk()
        {
            Ensure();
            foreach (var b in store.blueprints) NormalizePieces(b);
            var dir = Path.GetDirectoryName(LibraryPath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            // The full text goes to a .tmp file first. An existing library is then swapped out
            // with File.Replace, which keeps the previous copy as .bak. On the first save there is
            // nothing to replace, so the file is moved into place.
            var tmp = LibraryPath + ".tmp";
            File.WriteAllText(tmp, BlueprintJson.WriteLibrary(store), Encoding.UTF8);
            if (File.Exists(LibraryPath))
                File.Replace(tmp, LibraryPath, LibraryPath + ".bak");
            else
                File.Move(tmp, LibraryPath);
        }

        /// <summary>
        /// Null and unnamed entries are hidden, and the rest are sorted without regard to case. The
        /// result is a deferred query over the live list, so it should be enumerated before the
        /// library is changed.
        /// </summary>
        internal static IEnumerable<BlueprintRecord> List()
        {
            Ensure();
            return store.blueprints
                .Where(b => b != null && !string.IsNullOrWhiteSpace(b.name))
                .OrderBy(b => b.name, StringComparer.OrdinalIgnoreCase);
        }

        internal static BlueprintRecord Find(string name)
        {
            // A blank name returns null without loading the library. Otherwise the trimmed name is
            // compared ignoring case, so "  Hall " finds "hall".
            if (string.IsNullOrWhiteSpace(name)) return null;
            Ensure();
            return store.blueprints.FirstOrDefault(b => b != null &&
                string.Equals(b.name, name.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        // --- Clipboard -> blueprint -------------------------------------------

        internal static void SaveFromClipboard(string name)
        {
            // The size limit is checked against the raw clipboard count, before pieces without a
            // prefab are dropped.
            if (Release250.Clipboard == null || Release250.Clipboard.Count == 0)
                throw new InvalidOperationException("Clipboard is empty. Copy a volume or load a blueprint first.");

            name = SanitizeName(name);
            if (Release250.Clipboard.Count > MaxPiecesPerBlueprint)
                throw new InvalidOperationException($"Clipboard has too many pieces (max {MaxPiecesPerBlueprint}). Shrink the selection.");

            // ToDto returns null for null pieces and blank prefabs, which are dropped here, so the
            // count can reach zero. That is refused before any record is added or changed.
            var pieces = Release250.Clipboard.Select(ToDto).Where(p => p != null).ToArray();
            if (pieces.Length == 0)
                throw new InvalidOperationException("Clipboard had no valid pieces to save.");

            Ensure();
            // An existing name is overwritten in place, so the library limit below applies only to
            // new names. A full library can still re-save an existing blueprint.
            var rec = Find(name);
            if (rec == null)
            {
                if (store.blueprints.Count >= MaxBlueprints)
                    throw new InvalidOperationException($"Blueprint library is full ({MaxBlueprints}). Delete one first.");
                rec = new BlueprintRecord { name = name };
                store.blueprints.Add(rec);
            }

            // Re-saving under a different casing, such as "Hall" over "hall", changes the stored
            // spelling.
            rec.name = name;
            // The round-trip "o" format keeps the full UTC timestamp as text.
            rec.savedUtc = DateTime.UtcNow.ToString("o");
            rec.pieces = pieces;
            rec.pieceCount = rec.pieces.Length;

            SaveDisk();
            Plugin.Instance.Report($"Saved \"{name}\" ({rec.pieceCount} pieces).");
        }

        // --- Blueprint -> clipboard -------------------------------------------

        internal static void LoadToClipboard(string name)
        {
            // A null or blank name gives null here and so reaches the "Choose a blueprint" error.
            var rec = Find(name);
            if (rec == null) throw new ArgumentException("Choose a blueprint.");
            NormalizePieces(rec);
            if (rec.pieces == null || rec.pieces.Length == 0)
                throw new InvalidOperationException($"Blueprint \"{rec.name}\" has no pieces. Re-copy and save it again.");

            // Any paste preview is cancelled before the clipboard is cleared and refilled from the
            // record.
            Release250.CancelPastePreview(restoreOwnership: true);
            Release250.Clipboard.Clear();
            foreach (var dto in rec.pieces)
            {
                var cp = FromDto(dto);
                // FromDto skips pieces with a blank prefab, so the reported count can be lower
                // than the record's pieceCount.
                if (cp != null) Release250.Clipboard.Add(cp);
            }
            Plugin.Instance.Report($"Loaded \"{rec.name}\" ({Release250.Clipboard.Count} pieces).");
        }

        internal static void Rename(string fromName, string toName)
        {
            var rec = Find(fromName);
            if (rec == null) throw new ArgumentException("Choose a blueprint to rename.");
            toName = SanitizeName(toName);
            // Find on the new name can return the record being renamed. That is allowed, so a
            // change of case only, like "hall" to "Hall", succeeds.
            var clash = Find(toName);
            if (clash != null && !ReferenceEquals(clash, rec))
                throw new InvalidOperationException($"A blueprint named \"{toName}\" already exists.");
            var oldName = rec.name;
            rec.name = toName;
            SaveDisk();
            Plugin.Instance.Report($"Renamed \"{oldName}\" to \"{toName}\".");
        }

        internal static void Delete(string name)
        {
            Ensure();
            // Every entry matching the trimmed name, ignoring case, is removed, so duplicates that
            // differ only by case go together.
            var removed = store.blueprints.RemoveAll(b => b != null &&
                string.Equals(b.name, (name ?? "").Trim(), StringComparison.OrdinalIgnoreCase));
            if (removed <= 0) throw new ArgumentException("Blueprint not found.");
            SaveDisk();
            Plugin.Instance.Report($"Deleted \"{(name ?? "").Trim()}\".");
        }

        // --- Files ------------------------------------------------------------

        internal static string Export(string name)
        {
            // Export works on a copy and leaves the stored record unchanged apart from recomputing
            // its count.
            var rec = Find(name);
            if (rec == null) throw new ArgumentException("Choose a blueprint to export.");
            NormalizePieces(rec);
            if (rec.pieces == null || rec.pieces.Length == 0)
                throw new InvalidOperationException($"\"{rec.name}\" has no pieces to export. Load or re-save it, then export again.");

            Directory.CreateDirectory(ExportDir);
            // FileNameFor keeps letters, digits, '-' and '_' and turns spaces into '_', so "My
            // Hall #2" becomes "My_Hall_2.vbp". Names that differ only in dropped characters share
            // one file. A later export replaces it and keeps the earlier file as .bak.
            var file = FileNameFor(rec.name) + ".vbp";
            var path = Path.Combine(ExportDir, file);
            // Pieces are cloned and the count taken from the array. A missing timestamp is filled
            // with the current time.
            var toWrite = new BlueprintRecord
            {
                name = rec.name,
                savedUtc = string.IsNullOrEmpty(rec.savedUtc) ? DateTime.UtcNow.ToString("o") : rec.savedUtc,
                pieceCount = rec.pieces.Length,
                pieces = ClonePieces(rec.pieces)
            };
            var json = BlueprintJson.WriteRecord(toWrite);
            // If the serialized text lacks a "pieces" key, nothing is written, so no file without
            // piece data is produced.
            if (string.IsNullOrEmpty(json) || json.IndexOf("\"pieces\"", StringComparison.OrdinalIgnoreCase) < 0)
                throw new InvalidOperationException("Export failed to write piece data. Try saving the blueprint again.");
            var tmp = path + ".tmp";
            File.WriteAllText(tmp, json, Encoding.UTF8);
            if (File.Exists(path))
                File.Replace(tmp, path, path + ".bak");
            else
                File.Move(tmp, path);
            Plugin.Instance.Report($"Exported \"{rec.name}\" ({toWrite.pieceCount} pieces) as {file}.");
            return path;
        }

        internal static void ImportFile(string fileNameOrPath)
        {
            if (string.IsNullOrWhiteSpace(fileNameOrPath))
                throw new ArgumentException("Enter a .vbp file name or path.");

            // A relative name may resolve to the export folder or the app root, as
            // ResolveImportPath decides.
            var path = ResolveImportPath(fileNameOrPath.Trim());
            if (!File.Exists(path))
                throw new FileNotFoundException("Blueprint file not found: " + Path.GetFileName(path));
            // The size is checked before ReadAllText, so a file over 8 MiB is never loaded.
            if (new FileInfo(path).Length > MaxImportBytes)
                throw new InvalidOperationException($"Import file exceeds {MaxImportBytes / 1024 / 1024} MB.");

            var text = File.ReadAllText(path);

            // PlanBuild .blueprint (text format)
            if (text.StartsWith("#Name:") || path.EndsWith(".blueprint", StringComparison.OrdinalIgnoreCase))
            {
                // A PlanBuild parse with no usable pieces does not fail here. Control falls
                // through to the JSON attempts below.
                var pb = ParsePlanBuild(text, Path.GetFileNameWithoutExtension(path));
                if (pb != null && HasPieces(pb))
                {
                    UpsertImported(pb);
                    SaveDisk();
                    Plugin.Instance.Report($"Imported PlanBuild blueprint \"{pb.name}\" ({pb.pieceCount} pieces).");
                    return;
                }
            }

            // Single Valheaven blueprint JSON
            var single = BlueprintJson.ParseRecord(text);
            // NormalizePieces ignores null, so a text that is not a JSON record is still handled
            // by the checks that follow.
            NormalizePieces(single);
            if (single != null && HasPieces(single) && !string.IsNullOrWhiteSpace(single.name))
            {
                UpsertImported(single);
                SaveDisk();
                Plugin.Instance.Report($"Imported \"{single.name}\" ({single.pieceCount} pieces).");
                return;
            }
            // A named record with no pieces, whose text has no "pieces" key at all, gets this
            // specific error. Any other failure goes on to the library attempt.
            if (single != null && !string.IsNullOrWhiteSpace(single.name) && !HasPieces(single)
                && text.IndexOf("\"pieces\"", StringComparison.OrdinalIgnoreCase) < 0)
                throw new InvalidOperationException($"\"{single.name}\" is an incomplete .vbp (no pieces). Re-export with this Valheaven build.");

            // Full library file
            var lib = BlueprintJson.ParseLibrary(text);
            // Each record in a library file is taken on its own. Unnamed or empty ones are
            // skipped, and same-named ones replace the stored entry.
            if (lib?.blueprints != null && lib.blueprints.Count > 0)
            {
                var imported = 0;
                foreach (var b in lib.blueprints)
                {
                    NormalizePieces(b);
                    if (b == null || !HasPieces(b) || string.IsNullOrWhiteSpace(b.name)) continue;
                    UpsertImported(b);
                    imported++;
                }
                // If nothing was accepted, the method throws before SaveDisk, so the file on disk
                // is unchanged.
                if (imported == 0) throw new InvalidOperationException("No valid blueprints with pieces in that file.");
                SaveDisk();
                Plugin.Instance.Report($"Imported {imported} blueprint(s).");
                return;
            }

            throw new InvalidOperationException("Unrecognized blueprint file format.");
        }

        // --- PlanBuild compatibility ------------------------------------------

        private static BlueprintRecord ParsePlanBuild(string content, string defaultName)
        {
            // Blank lines are dropped. Until a "#Pieces" header appears, only "#Name:" lines are
            // used, and after it every line not starting with '#' is a piece.
            var lines = content.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            var name = defaultName;
            var inPieces = false;
            var pieces = new List<BlueprintPieceDto>();

            foreach (var line in lines)
            {
                // 6 is the length of "#Name:". A later "#Name:" line replaces an earlier one, and
                // the file name is the fallback.
                if (line.StartsWith("#Name:", StringComparison.OrdinalIgnoreCase))
                    name = line.Substring(6).Trim();
                else if (line.StartsWith("#Pieces", StringComparison.OrdinalIgnoreCase))
                    inPieces = true;
                else if (inPieces && !line.StartsWith("#"))
                {
                    // A piece line needs at least 9 ';' fields. Field 0 is the prefab and fields 2
                    // to 8 are position and rotation, while field 1 is not read. For example,
                    // "wood_wall;a;1.5;0;2;0;0;0;1" gives position (1.5, 0, 2) with identity
                    // rotation.
                    var parts = line.Split(';');
                    if (parts.Length < 9) continue;
                    try
                    {
                        var piece = new BlueprintPieceDto
                        {
                            prefab = parts[0].Trim(),
                            x = float.Parse(parts[2], System.Globalization.CultureInfo.InvariantCulture),
                            y = float.Parse(parts[3], System.Globalization.CultureInfo.InvariantCulture),
                            z = float.Parse(parts[4], System.Globalization.CultureInfo.InvariantCulture),
                            qx = float.Parse(parts[5], System.Globalization.CultureInfo.InvariantCulture),
                            qy = float.Parse(parts[6], System.Globalization.CultureInfo.InvariantCulture),
                            qz = float.Parse(parts[7], System.Globalization.CultureInfo.InvariantCulture),
                            qw = float.Parse(parts[8], System.Globalization.CultureInfo.InvariantCulture)
                        };
                        // Scale is read only from lines with 13 or more fields, taken from the
                        // last three. If it is unreadable, the piece is kept without it, and
                        // FromDto later treats zero scale axes as 1.
                        if (parts.Length >= 13)
                        {
                            try
                            {
                                piece.sx = float.Parse(parts[parts.Length - 3], System.Globalization.CultureInfo.InvariantCulture);
                                piece.sy = float.Parse(parts[parts.Length - 2], System.Globalization.CultureInfo.InvariantCulture);
                                piece.sz = float.Parse(parts[parts.Length - 1], System.Globalization.CultureInfo.InvariantCulture);
                            }
                            catch { }
                        }
                        // A line whose position or rotation fails to parse throws before this Add
                        // and is skipped silently by the outer catch.
                        pieces.Add(piece);
                    }
                    catch { }
                }
            }

            // Null tells ImportFile to try the JSON formats instead.
            if (pieces.Count == 0) return null;
            return new BlueprintRecord
            {
                name = name,
                savedUtc = DateTime.UtcNow.ToString("o"),
                pieceCount = pieces.Count,
                pieces = pieces.ToArray()
            };
        }

        // --- Listing and validation -------------------------------------------

        internal static IEnumerable<string> ListExportFiles()
        {
            // Only file names, not paths, are returned, filtered to .vbp and .blueprint. Any
            // file-system error gives an empty list.
            try
            {
                if (!Directory.Exists(ExportDir))
                    return Array.Empty<string>();
                return Directory.GetFiles(ExportDir, "*.*")
                    .Where(f => f.EndsWith(".vbp", StringComparison.OrdinalIgnoreCase)
                             || f.EndsWith(".blueprint", StringComparison.OrdinalIgnoreCase))
                    .Select(Path.GetFileName)
                    .Where(f => !string.IsNullOrEmpty(f))
                    .OrderBy(f => f, StringComparer.OrdinalIgnoreCase);
            }
            catch { return Array.Empty<string>(); }
        }

        /// <summary>
        /// Builds a synthetic record, writes it with BlueprintJson and parses it back. It passes
        /// only if the key survives and the count and the first and last prefabs match. pieceCount
        /// must be at least 1, since both the first and last pieces are indexed.
        /// </summary>
        internal static bool ValidateSerializationRoundTrip(int pieceCount = 48)
        {
            var pieces = new BlueprintPieceDto[pieceCount];
            for (var i = 0; i < pieceCount; i++)
                pieces[i] = new BlueprintPieceDto
                {
                    prefab = "wood_wall_" + i,
                    x = i * 0.1f,
                    y = 1f,
                    z = -i * 0.05f,
                    qx = 0f, qy = 0f, qz = 0f, qw = 1f,
                    sx = 1f, sy = 1f, sz = 1f
                };
            var rec = new BlueprintRecord { name = "roundtrip", savedUtc = "2026-01-01T00:00:00Z", pieceCount = pieceCount, pieces = pieces };
            var json = BlueprintJson.WriteRecord(rec);
            if (json.IndexOf("\"pieces\"", StringComparison.OrdinalIgnoreCase) < 0) return false;
            var back = BlueprintJson.ParseRecord(json);
            NormalizePieces(back);
            if (back == null || back.pieces == null || back.pieces.Length != pieceCount) return false;
            if (!string.Equals(back.pieces[0].prefab, "wood_wall_0", StringComparison.Ordinal)) return false;
            if (!string.Equals(back.pieces[pieceCount - 1].prefab, "wood_wall_" + (pieceCount - 1), StringComparison.Ordinal)) return false;
            return true;
        }

        // --- Internals --------------------------------------------------------

        private static void UpsertImported(BlueprintRecord incoming)
        {
            Ensure();
            // An invalid name throws before the library is touched.
            var name = SanitizeName(incoming.name);
            NormalizePieces(incoming);
            // This limit is checked on the incoming count before blank-prefab pieces are filtered
            // out.
            if (incoming.pieces.Length > MaxPiecesPerBlueprint)
                throw new InvalidOperationException($"Blueprint \"{name}\" exceeds max piece count.");
            // Pieces with a blank prefab are dropped. The rest are cloned so the library never
            // shares piece objects with the parsed input. None left is refused before any change.
            var pieces = ClonePieces(incoming.pieces.Where(p => p != null && !string.IsNullOrWhiteSpace(p.prefab)).ToArray());
            if (pieces.Length == 0)
                throw new InvalidOperationException($"Imported blueprint \"{name}\" had no valid pieces.");
            // An import whose name matches an existing entry, ignoring case, replaces that entry's
            // pieces and timestamp. Only new names count against the library limit.
            var existing = Find(name);
            if (existing == null)
            {
                if (store.blueprints.Count >= MaxBlueprints)
                    throw new InvalidOperationException("Library full while importing. Delete some blueprints first.");
                existing = new BlueprintRecord { name = name };
                store.blueprints.Add(existing);
            }
            existing.name = name;
            existing.savedUtc = string.IsNullOrEmpty(incoming.savedUtc) ? DateTime.UtcNow.ToString("o") : incoming.savedUtc;
            existing.pieces = pieces;
            existing.pieceCount = existing.pieces.Length;
        }

        /// <summary>
        /// Records with null pieces get an empty array, and pieceCount always ends equal to the
        /// array length. A null record is ignored.
        /// </summary>
        private static void NormalizePieces(BlueprintRecord record)
        {
            if (record == null) return;
            if (record.pieces == null) record.pieces = Array.Empty<BlueprintPieceDto>();
            record.pieceCount = record.pieces.Length;
        }

        private static bool HasPieces(BlueprintRecord record)
            => record != null && record.pieces != null && record.pieces.Length > 0;

        /// <summary>
        /// Copies each field into new DTOs. Null entries become default DTOs, so the result has the
        /// same length as the source.
        /// </summary>
        private static BlueprintPieceDto[] ClonePieces(BlueprintPieceDto[] source)
        {
            if (source == null || source.Length == 0) return Array.Empty<BlueprintPieceDto>();
            var copy = new BlueprintPieceDto[source.Length];
            for (var i = 0; i < source.Length; i++)
            {
                var p = source[i];
                if (p == null) { copy[i] = new BlueprintPieceDto(); continue; }
                copy[i] = new BlueprintPieceDto
                {
                    prefab = p.prefab, x = p.x, y = p.y, z = p.z,
                    qx = p.qx, qy = p.qy, qz = p.qz, qw = p.qw,
                    sx = p.sx, sy = p.sy, sz = p.sz
                };
            }
            return copy;
        }

        /// <summary>
        /// A rooted path is used as given, after full-path expansion. A relative one is tried in
        /// the export folder, with ".vbp" added when it has neither known extension, and then
        /// unchanged under the app root. For example, "castle" tries ExportDir/castle.vbp first.
        /// </summary>
        private static string ResolveImportPath(string input)
        {
            if (Path.IsPathRooted(input)) return Path.GetFullPath(input);
            var inExport = Path.Combine(ExportDir, input);
            if (!inExport.EndsWith(".vbp", StringComparison.OrdinalIgnoreCase)
                && !inExport.EndsWith(".blueprint", StringComparison.OrdinalIgnoreCase))
                inExport += ".vbp";
            if (File.Exists(inExport)) return inExport;
            var inRoot = Path.Combine(AppPaths.Root, input);
            if (File.Exists(inRoot)) return inRoot;
            // If neither candidate exists, the export-folder path is returned, so the not-found
            // message names that file.
            return inExport;
        }

        private static string SanitizeName(string name)
        {
            // The name passes through Rules.Text with the 64-character limit and is then trimmed.
            // An empty result is refused.
            name = Rules.Text(name, MaxNameLen).Trim();
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException("Enter a blueprint name.");
            return name;
        }

        private static string FileNameFor(string name)
        {
            var sb = new StringBuilder(name.Length);
            foreach (var ch in name)
            {
                if (char.IsLetterOrDigit(ch) || ch == '-' || ch == '_' || ch == ' ')
                    sb.Append(ch == ' ' ? '_' : ch);
            }
            // Leading and trailing underscores are trimmed. A name with no kept characters, such
            // as "###", falls back to "blueprint".
            var safe = sb.ToString().Trim('_');
            return string.IsNullOrEmpty(safe) ? "blueprint" : safe;
        }

        private static BlueprintPieceDto ToDto(Release250.CopiedPiece piece)
        {
            // Returns null for null pieces and blank prefabs. SaveFromClipboard filters those out.
            if (piece == null || string.IsNullOrWhiteSpace(piece.Prefab)) return null;
            var q = piece.LocalRot;
            var s = piece.Scale;
            var p = piece.LocalPos;
            return new BlueprintPieceDto
            {
                prefab = piece.Prefab,
                x = p.x, y = p.y, z = p.z,
                qx = q.x, qy = q.y, qz = q.z, qw = q.w,
                sx = s.x, sy = s.y, sz = s.z
            };
        }

        private static Release250.CopiedPiece FromDto(BlueprintPieceDto dto)
        {
            if (dto == null || string.IsNullOrWhiteSpace(dto.prefab)) return null;
            var q = new Quaternion(dto.qx, dto.qy, dto.qz, dto.qw);
            // An all-zero quaternion cannot be normalized into a rotation, so it becomes identity.
            // Any other value is scaled to unit length.
            if (q.x == 0f && q.y == 0f && q.z == 0f && q.w == 0f) q = Quaternion.identity;
            else q.Normalize();
            // Each zero scale axis becomes 1, so (0, 2, 0) loads as (1, 2, 1). This covers files
            // that store no scale.
            var scale = new Vector3(dto.sx == 0f ? 1f : dto.sx, dto.sy == 0f ? 1f : dto.sy, dto.sz == 0f ? 1f : dto.sz);
            return new Release250.CopiedPiece
            {
                Prefab = dto.prefab.Trim(),
                LocalPos = new Vector3(dto.x, dto.y, dto.z),
                LocalRot = q,
                Scale = scale
            };
        }
    }
}
