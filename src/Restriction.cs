/*
 * Restriction names as string constants; each getter returns a literal spelled the same as the
 * property's name.
 */
using System;

namespace DorneNor.Shared
{
    public static class Restriction
    {
        public static String NONE => "NONE";
        public static String REQUIRES_PERMIT => "REQUIRES_PERMIT";
        public static String REQUIRES_UTILITY_PERMIT => "REQUIRES_UTILITY_PERMIT";
        public static string IS_PERMIT => "IS_PERMIT";
        public static string WARN => "WARN";
    }
}
