/*
 * Describes a package by identifier, version string, numeric version id and file path. Equality
 * uses identifier and version when an identifier exists, and the path otherwise. The string
 * getters turn a null field into an empty string, so Equals and GetHashCode can read Length
 * without null checks.
 */
using System;

namespace quameVik.CoreFoundation
{
    public class PackageInfo : IDisposable
    {
        int m_VersionId;
        string m_version;
        string m_identifier;
        string m_pkgPath;

        public int VersionId
        {
            get { return m_VersionId; }
        }

        public string Version
        {
            get
            {
                if (String.IsNullOrEmpty(m_version))
                    m_version = String.Empty;
                return m_version;
            }
        }


        public string Identifier
        {
            get
            {
                if (String.IsNullOrEmpty(m_identifier))
                    m_identifier = String.Empty;
                return m_identifier;
            }
        }

        public string PackagePath
        {
            get
            {
                if (String.IsNullOrEmpty(m_pkgPath))
                    m_pkgPath = String.Empty;
                return m_pkgPath;
            }
        }

        /// <summary>
        /// Releases nothing; it only tells the garbage collector to skip finalization for this
        /// object.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Hashes the identifier ignoring case, or the path when the identifier is empty. This
        /// matches the key Equals compares, so objects that compare equal share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(Identifier.Length > 0 ? Identifier : PackagePath);
        }

        public override bool Equals(object obj)
        {
            bool isEqual = false;
            if (obj == null)
                return false;
            if (Object.ReferenceEquals(obj, this))
                return true;
            if (GetType() != obj.GetType())
                return false;

            var info = (PackageInfo)obj;
            if (info != null)
            {
                // With an identifier, two distinct objects match only when their identifiers agree
                // ignoring case and either this version string is non-empty and equal, or this
                // VersionId is positive and equal. For example, 'a' with '1.0' equals 'A' with
                // '1.0', but entries with an empty version and VersionId 0 never match.
                if (this.Identifier.Length > 0)
                {
                    if (String.Compare(this.Identifier, info.Identifier, true) == 0)
                    {
                        if ((this.Version.Length > 0 && String.Compare(this.Version, info.Version, true) == 0) ||
                            (this.VersionId > 0 && this.VersionId == info.VersionId))
                            isEqual = true;
                    }
                }
                else
                {
                    if (String.Compare(this.PackagePath, info.PackagePath, true) == 0)
                        isEqual = true;
                }
            }

            return isEqual;
        }
    }
}
