/*
 * Each public static accessor returns one string: it reads a numbered slot of Cache and calls
 * DecodeAndCache only when that slot is null, passing the same slot number and two more numbers.
 * The accessors run from 1059 to 1270 in order, one per slot, and none calls another. Their second
 * and third arguments form an unbroken chain: every accessor's second argument equals the previous
 * accessor's second argument plus that accessor's third argument. Callers need no setup or call
 * order, because each accessor decides alone whether the decode step runs.
 */
namespace App.Strings
{
    internal partial class StringTable
    {
        /// <summary>
        /// The null-coalescing operator makes the decode step conditional. When Cache[1059] holds
        /// any non-null string, that string is returned at once and DecodeAndCache is never
        /// reached, so a repeated call costs only one indexed read.
        /// </summary>
        public static string CachedString1059()
        {
            // The number 1059 is both the slot read and the first argument passed, a pairing every
            // accessor below keeps. The chain starts at 45109 here: 45109 plus the third argument
            // 4 gives 45113, which is the second argument of CachedString1060.
            return Cache[1059] ?? DecodeAndCache(1059, 45109, 4);
        }

        public static string CachedString1060()
        {
            // If DecodeAndCache yields null, the ?? expression hands that null straight to the
            // caller, since nothing after it checks the result. For the chain, 45113 plus 85 gives
            // 45198, the second argument passed by CachedString1061.
            return Cache[1060] ?? DecodeAndCache(1060, 45113, 85);
        }

        public static string CachedString1061()
        {
            // 45198 plus 56 gives 45254, so the next accessor's second argument follows directly
            // from these two values.
            return Cache[1061] ?? DecodeAndCache(1061, 45198, 56);
        }

        public static string CachedString1062()
        {
            // 45254 plus 13 gives 45267, which CachedString1063 passes as its second argument.
            return Cache[1062] ?? DecodeAndCache(1062, 45254, 13);
        }

        public static string CachedString1063()
        {
            // 45267 plus 51 gives 45318, continuing the chain into CachedString1064.
            return Cache[1063] ?? DecodeAndCache(1063, 45267, 51);
        }

        public static string CachedString1064()
        {
            // Worked step: 45318 plus 137 gives 45455, the second argument of CachedString1065. A
            // change to either value here leaves every later second argument off this running sum.
            return Cache[1064] ?? DecodeAndCache(1064, 45318, 137);
        }

        public static string CachedString1065()
        {
            // 45455 plus 112 gives 45567, which CachedString1066 takes as its second argument.
            return Cache[1065] ?? DecodeAndCache(1065, 45455, 112);
        }

        public static string CachedString1066()
        {
            // The third argument 2 is among the smallest in this range, and 45567 plus 2 gives
            // 45569 for CachedString1067.
            return Cache[1066] ?? DecodeAndCache(1066, 45567, 2);
        }

        public static string CachedString1067()
        {
            return Cache[1067] ?? DecodeAndCache(1067, 45569, 32);
        }

        public static string CachedString1068()
        {
            return Cache[1068] ?? DecodeAndCache(1068, 45601, 10);
        }

        public static string CachedString1069()
        {
            return Cache[1069] ?? DecodeAndCache(1069, 45611, 58);
        }

        public static string CachedString1070()
        {
            return Cache[1070] ?? DecodeAndCache(1070, 45669, 62);
        }

        public static string CachedString1071()
        {
            // The third argument 292 is the largest among these accessors. 45731 plus 292 gives
            // 46023, so the next second argument jumps by that full amount.
            return Cache[1071] ?? DecodeAndCache(1071, 45731, 292);
        }

        public static string CachedString1072()
        {
            // 46023 plus 196 gives 46219, the second argument of CachedString1073.
            return Cache[1072] ?? DecodeAndCache(1072, 46023, 196);
        }

        public static string CachedString1073()
        {
            // 46219 plus 216 gives 46435, carried into CachedString1074.
            return Cache[1073] ?? DecodeAndCache(1073, 46219, 216);
        }

        public static string CachedString1074()
        {
            return Cache[1074] ?? DecodeAndCache(1074, 46435, 152);
        }

        public static string CachedString1075()
        {
            return Cache[1075] ?? DecodeAndCache(1075, 46587, 52);
        }

        public static string CachedString1076()
        {
            return Cache[1076] ?? DecodeAndCache(1076, 46639, 60);
        }

        public static string CachedString1077()
        {
            return Cache[1077] ?? DecodeAndCache(1077, 46699, 46);
        }

        public static string CachedString1078()
        {
            return Cache[1078] ?? DecodeAndCache(1078, 46745, 27);
        }

        public static string CachedString1079()
        {
            // 46772 plus 164 gives 46936, and CachedString1080 starts from exactly that value.
            return Cache[1079] ?? DecodeAndCache(1079, 46772, 164);
        }

        public static string CachedString1080()
        {
            // 46936 plus 9 gives 46945, the second argument of CachedString1081.
            return Cache[1080] ?? DecodeAndCache(1080, 46936, 9);
        }

        public static string CachedString1081()
        {
            return Cache[1081] ?? DecodeAndCache(1081, 46945, 87);
        }

        public static string CachedString1082()
        {
            return Cache[1082] ?? DecodeAndCache(1082, 47032, 90);
        }

        public static string CachedString1083()
        {
            return Cache[1083] ?? DecodeAndCache(1083, 47122, 49);
        }

        public static string CachedString1084()
        {
            return Cache[1084] ?? DecodeAndCache(1084, 47171, 62);
        }

        public static string CachedString1085()
        {
            return Cache[1085] ?? DecodeAndCache(1085, 47233, 36);
        }

        public static string CachedString1086()
        {
            return Cache[1086] ?? DecodeAndCache(1086, 47269, 49);
        }

        public static string CachedString1087()
        {
            return Cache[1087] ?? DecodeAndCache(1087, 47318, 29);
        }

        public static string CachedString1088()
        {
            return Cache[1088] ?? DecodeAndCache(1088, 47347, 34);
        }

        public static string CachedString1089()
        {
            return Cache[1089] ?? DecodeAndCache(1089, 47381, 35);
        }

        public static string CachedString1090()
        {
            return Cache[1090] ?? DecodeAndCache(1090, 47416, 31);
        }

        public static string CachedString1091()
        {
            return Cache[1091] ?? DecodeAndCache(1091, 47447, 22);
        }

        public static string CachedString1092()
        {
            // CachedString1092 and CachedString1093 share the third argument 7, but their second
            // arguments differ. 47469 plus 7 gives 47476 for CachedString1093, so the two read
            // separate slots and decode separately.
            return Cache[1092] ?? DecodeAndCache(1092, 47469, 7);
        }

        public static string CachedString1093()
        {
            // 47476 plus 7 gives 47483, which CachedString1094 passes. Equal third arguments do
            // not make two accessors share a slot, because the slot comes only from the first
            // number.
            return Cache[1093] ?? DecodeAndCache(1093, 47476, 7);
        }

        public static string CachedString1094()
        {
            // 47483 plus 58 gives 47541, the second argument of CachedString1095.
            return Cache[1094] ?? DecodeAndCache(1094, 47483, 58);
        }

        public static string CachedString1095()
        {
            return Cache[1095] ?? DecodeAndCache(1095, 47541, 25);
        }

        public static string CachedString1096()
        {
            return Cache[1096] ?? DecodeAndCache(1096, 47566, 32);
        }

        public static string CachedString1097()
        {
            return Cache[1097] ?? DecodeAndCache(1097, 47598, 15);
        }

        public static string CachedString1098()
        {
            return Cache[1098] ?? DecodeAndCache(1098, 47613, 12);
        }

        public static string CachedString1099()
        {
            // The third argument 3 is small, and 47625 plus 3 gives 47628 for CachedString1100.
            return Cache[1099] ?? DecodeAndCache(1099, 47625, 3);
        }

        public static string CachedString1100()
        {
            return Cache[1100] ?? DecodeAndCache(1100, 47628, 50);
        }

        public static string CachedString1101()
        {
            return Cache[1101] ?? DecodeAndCache(1101, 47678, 54);
        }

        public static string CachedString1102()
        {
            return Cache[1102] ?? DecodeAndCache(1102, 47732, 51);
        }

        public static string CachedString1103()
        {
            return Cache[1103] ?? DecodeAndCache(1103, 47783, 49);
        }

        public static string CachedString1104()
        {
            return Cache[1104] ?? DecodeAndCache(1104, 47832, 29);
        }

        public static string CachedString1105()
        {
            // 47861 plus 97 gives 47958, matching the second argument of CachedString1106.
            return Cache[1105] ?? DecodeAndCache(1105, 47861, 97);
        }

        public static string CachedString1106()
        {
            return Cache[1106] ?? DecodeAndCache(1106, 47958, 60);
        }

        public static string CachedString1107()
        {
            return Cache[1107] ?? DecodeAndCache(1107, 48018, 57);
        }

        public static string CachedString1108()
        {
            return Cache[1108] ?? DecodeAndCache(1108, 48075, 59);
        }

        public static string CachedString1109()
        {
            return Cache[1109] ?? DecodeAndCache(1109, 48134, 35);
        }

        public static string CachedString1110()
        {
            return Cache[1110] ?? DecodeAndCache(1110, 48169, 78);
        }

        public static string CachedString1111()
        {
            // 48247 plus 216 gives 48463, which CachedString1112 uses.
            return Cache[1111] ?? DecodeAndCache(1111, 48247, 216);
        }

        public static string CachedString1112()
        {
            // 48463 plus 253 gives 48716, the second argument of CachedString1113. Only the 292 of
            // CachedString1071 is larger in this range.
            return Cache[1112] ?? DecodeAndCache(1112, 48463, 253);
        }

        public static string CachedString1113()
        {
            return Cache[1113] ?? DecodeAndCache(1113, 48716, 99);
        }

        public static string CachedString1114()
        {
            // 48815 plus 186 gives 49001, carried into CachedString1115.
            return Cache[1114] ?? DecodeAndCache(1114, 48815, 186);
        }

        public static string CachedString1115()
        {
            return Cache[1115] ?? DecodeAndCache(1115, 49001, 62);
        }

        public static string CachedString1116()
        {
            return Cache[1116] ?? DecodeAndCache(1116, 49063, 54);
        }

        public static string CachedString1117()
        {
            // 49117 plus 129 gives 49246, the next accessor's second argument.
            return Cache[1117] ?? DecodeAndCache(1117, 49117, 129);
        }

        public static string CachedString1118()
        {
            return Cache[1118] ?? DecodeAndCache(1118, 49246, 63);
        }

        public static string CachedString1119()
        {
            return Cache[1119] ?? DecodeAndCache(1119, 49309, 86);
        }

        public static string CachedString1120()
        {
            return Cache[1120] ?? DecodeAndCache(1120, 49395, 80);
        }

        public static string CachedString1121()
        {
            // 49475 plus 9 gives 49484, which CachedString1122 passes.
            return Cache[1121] ?? DecodeAndCache(1121, 49475, 9);
        }

        public static string CachedString1122()
        {
            return Cache[1122] ?? DecodeAndCache(1122, 49484, 73);
        }

        public static string CachedString1123()
        {
            return Cache[1123] ?? DecodeAndCache(1123, 49557, 89);
        }

        public static string CachedString1124()
        {
            return Cache[1124] ?? DecodeAndCache(1124, 49646, 92);
        }

        public static string CachedString1125()
        {
            return Cache[1125] ?? DecodeAndCache(1125, 49738, 87);
        }

        public static string CachedString1126()
        {
            return Cache[1126] ?? DecodeAndCache(1126, 49825, 67);
        }

        public static string CachedString1127()
        {
            return Cache[1127] ?? DecodeAndCache(1127, 49892, 98);
        }

        public static string CachedString1128()
        {
            return Cache[1128] ?? DecodeAndCache(1128, 49990, 82);
        }

        public static string CachedString1129()
        {
            return Cache[1129] ?? DecodeAndCache(1129, 50072, 83);
        }

        public static string CachedString1130()
        {
            // 50155 plus 18 gives 50173 for CachedString1131.
            return Cache[1130] ?? DecodeAndCache(1130, 50155, 18);
        }

        public static string CachedString1131()
        {
            return Cache[1131] ?? DecodeAndCache(1131, 50173, 36);
        }

        public static string CachedString1132()
        {
            return Cache[1132] ?? DecodeAndCache(1132, 50209, 56);
        }

        public static string CachedString1133()
        {
            return Cache[1133] ?? DecodeAndCache(1133, 50265, 78);
        }

        public static string CachedString1134()
        {
            return Cache[1134] ?? DecodeAndCache(1134, 50343, 24);
        }

        public static string CachedString1135()
        {
            return Cache[1135] ?? DecodeAndCache(1135, 50367, 37);
        }

        public static string CachedString1136()
        {
            return Cache[1136] ?? DecodeAndCache(1136, 50404, 23);
        }

        public static string CachedString1137()
        {
            // Like CachedString1066, this accessor passes a third argument of 2. 50427 plus 2
            // gives 50429, the second argument of CachedString1138.
            return Cache[1137] ?? DecodeAndCache(1137, 50427, 2);
        }

        public static string CachedString1138()
        {
            return Cache[1138] ?? DecodeAndCache(1138, 50429, 44);
        }

        public static string CachedString1139()
        {
            // 50473 plus 109 gives 50582, continuing into CachedString1140.
            return Cache[1139] ?? DecodeAndCache(1139, 50473, 109);
        }

        public static string CachedString1140()
        {
            return Cache[1140] ?? DecodeAndCache(1140, 50582, 36);
        }

        public static string CachedString1141()
        {
            // 50618 plus 4 gives 50622, the second argument of CachedString1142.
            return Cache[1141] ?? DecodeAndCache(1141, 50618, 4);
        }

        public static string CachedString1142()
        {
            return Cache[1142] ?? DecodeAndCache(1142, 50622, 99);
        }

        public static string CachedString1143()
        {
            return Cache[1143] ?? DecodeAndCache(1143, 50721, 80);
        }

        public static string CachedString1144()
        {
            return Cache[1144] ?? DecodeAndCache(1144, 50801, 81);
        }

        public static string CachedString1145()
        {
            return Cache[1145] ?? DecodeAndCache(1145, 50882, 75);
        }

        public static string CachedString1146()
        {
            return Cache[1146] ?? DecodeAndCache(1146, 50957, 65);
        }

        public static string CachedString1147()
        {
            return Cache[1147] ?? DecodeAndCache(1147, 51022, 37);
        }

        public static string CachedString1148()
        {
            return Cache[1148] ?? DecodeAndCache(1148, 51059, 73);
        }

        public static string CachedString1149()
        {
            return Cache[1149] ?? DecodeAndCache(1149, 51132, 43);
        }

        public static string CachedString1150()
        {
            return Cache[1150] ?? DecodeAndCache(1150, 51175, 68);
        }

        public static string CachedString1151()
        {
            return Cache[1151] ?? DecodeAndCache(1151, 51243, 89);
        }

        public static string CachedString1152()
        {
            return Cache[1152] ?? DecodeAndCache(1152, 51332, 59);
        }

        public static string CachedString1153()
        {
            return Cache[1153] ?? DecodeAndCache(1153, 51391, 67);
        }

        public static string CachedString1154()
        {
            return Cache[1154] ?? DecodeAndCache(1154, 51458, 27);
        }

        public static string CachedString1155()
        {
            return Cache[1155] ?? DecodeAndCache(1155, 51485, 68);
        }

        public static string CachedString1156()
        {
            return Cache[1156] ?? DecodeAndCache(1156, 51553, 62);
        }

        public static string CachedString1157()
        {
            return Cache[1157] ?? DecodeAndCache(1157, 51615, 85);
        }

        public static string CachedString1158()
        {
            return Cache[1158] ?? DecodeAndCache(1158, 51700, 16);
        }

        public static string CachedString1159()
        {
            return Cache[1159] ?? DecodeAndCache(1159, 51716, 57);
        }

        public static string CachedString1160()
        {
            return Cache[1160] ?? DecodeAndCache(1160, 51773, 9);
        }

        public static string CachedString1161()
        {
            return Cache[1161] ?? DecodeAndCache(1161, 51782, 85);
        }

        public static string CachedString1162()
        {
            return Cache[1162] ?? DecodeAndCache(1162, 51867, 16);
        }

        public static string CachedString1163()
        {
            // 51883 plus 115 gives 51998, which CachedString1164 passes.
            return Cache[1163] ?? DecodeAndCache(1163, 51883, 115);
        }

        public static string CachedString1164()
        {
            return Cache[1164] ?? DecodeAndCache(1164, 51998, 88);
        }

        public static string CachedString1165()
        {
            return Cache[1165] ?? DecodeAndCache(1165, 52086, 79);
        }

        public static string CachedString1166()
        {
            return Cache[1166] ?? DecodeAndCache(1166, 52165, 59);
        }

        public static string CachedString1167()
        {
            // The first check reads slot 1167 only, so another accessor's cached value never
            // satisfies this one. 52224 plus 61 gives 52285 for CachedString1168.
            return Cache[1167] ?? DecodeAndCache(1167, 52224, 61);
        }

        public static string CachedString1168()
        {
            return Cache[1168] ?? DecodeAndCache(1168, 52285, 79);
        }

        public static string CachedString1169()
        {
            return Cache[1169] ?? DecodeAndCache(1169, 52364, 86);
        }

        public static string CachedString1170()
        {
            return Cache[1170] ?? DecodeAndCache(1170, 52450, 58);
        }

        public static string CachedString1171()
        {
            return Cache[1171] ?? DecodeAndCache(1171, 52508, 80);
        }

        public static string CachedString1172()
        {
            return Cache[1172] ?? DecodeAndCache(1172, 52588, 53);
        }

        public static string CachedString1173()
        {
            return Cache[1173] ?? DecodeAndCache(1173, 52641, 74);
        }

        public static string CachedString1174()
        {
            return Cache[1174] ?? DecodeAndCache(1174, 52715, 14);
        }

        public static string CachedString1175()
        {
            return Cache[1175] ?? DecodeAndCache(1175, 52729, 62);
        }

        public static string CachedString1176()
        {
            // 52791 plus 8 gives 52799, the second argument of CachedString1177.
            return Cache[1176] ?? DecodeAndCache(1176, 52791, 8);
        }

        public static string CachedString1177()
        {
            return Cache[1177] ?? DecodeAndCache(1177, 52799, 77);
        }

        public static string CachedString1178()
        {
            return Cache[1178] ?? DecodeAndCache(1178, 52876, 74);
        }

        public static string CachedString1179()
        {
            return Cache[1179] ?? DecodeAndCache(1179, 52950, 70);
        }

        public static string CachedString1180()
        {
            return Cache[1180] ?? DecodeAndCache(1180, 53020, 74);
        }

        public static string CachedString1181()
        {
            return Cache[1181] ?? DecodeAndCache(1181, 53094, 20);
        }

        public static string CachedString1182()
        {
            return Cache[1182] ?? DecodeAndCache(1182, 53114, 23);
        }

        public static string CachedString1183()
        {
            return Cache[1183] ?? DecodeAndCache(1183, 53137, 63);
        }

        public static string CachedString1184()
        {
            return Cache[1184] ?? DecodeAndCache(1184, 53200, 19);
        }

        public static string CachedString1185()
        {
            return Cache[1185] ?? DecodeAndCache(1185, 53219, 39);
        }

        public static string CachedString1186()
        {
            return Cache[1186] ?? DecodeAndCache(1186, 53258, 67);
        }

        public static string CachedString1187()
        {
            return Cache[1187] ?? DecodeAndCache(1187, 53325, 17);
        }

        public static string CachedString1188()
        {
            // 53342 plus 8 gives 53350, carried into CachedString1189.
            return Cache[1188] ?? DecodeAndCache(1188, 53342, 8);
        }

        public static string CachedString1189()
        {
            return Cache[1189] ?? DecodeAndCache(1189, 53350, 63);
        }

        public static string CachedString1190()
        {
            return Cache[1190] ?? DecodeAndCache(1190, 53413, 46);
        }

        public static string CachedString1191()
        {
            return Cache[1191] ?? DecodeAndCache(1191, 53459, 17);
        }

        public static string CachedString1192()
        {
            return Cache[1192] ?? DecodeAndCache(1192, 53476, 23);
        }

        public static string CachedString1193()
        {
            return Cache[1193] ?? DecodeAndCache(1193, 53499, 96);
        }

        public static string CachedString1194()
        {
            // 53595 plus 7 gives 53602 for CachedString1195.
            return Cache[1194] ?? DecodeAndCache(1194, 53595, 7);
        }

        public static string CachedString1195()
        {
            return Cache[1195] ?? DecodeAndCache(1195, 53602, 15);
        }

        public static string CachedString1196()
        {
            return Cache[1196] ?? DecodeAndCache(1196, 53617, 96);
        }

        public static string CachedString1197()
        {
            return Cache[1197] ?? DecodeAndCache(1197, 53713, 11);
        }

        public static string CachedString1198()
        {
            // CachedString1198 through CachedString1201 all pass 96 as the third argument, so
            // their second arguments step evenly: 53724, 53820, 53916, 54012, and then 54108 for
            // CachedString1202.
            return Cache[1198] ?? DecodeAndCache(1198, 53724, 96);
        }

        public static string CachedString1199()
        {
            // 53820 is 53724 plus 96, and adding 96 again gives 53916 for the next accessor. Each
            // of the four still checks and fills only its own slot.
            return Cache[1199] ?? DecodeAndCache(1199, 53820, 96);
        }

        public static string CachedString1200()
        {
            return Cache[1200] ?? DecodeAndCache(1200, 53916, 96);
        }

        public static string CachedString1201()
        {
            // 54012 plus 96 gives 54108, which ends the run of equal steps at CachedString1202.
            return Cache[1201] ?? DecodeAndCache(1201, 54012, 96);
        }

        public static string CachedString1202()
        {
            return Cache[1202] ?? DecodeAndCache(1202, 54108, 10);
        }

        public static string CachedString1203()
        {
            // 54118 plus 100 gives 54218, the second argument of CachedString1204.
            return Cache[1203] ?? DecodeAndCache(1203, 54118, 100);
        }

        public static string CachedString1204()
        {
            return Cache[1204] ?? DecodeAndCache(1204, 54218, 9);
        }

        public static string CachedString1205()
        {
            return Cache[1205] ?? DecodeAndCache(1205, 54227, 77);
        }

        public static string CachedString1206()
        {
            return Cache[1206] ?? DecodeAndCache(1206, 54304, 71);
        }

        public static string CachedString1207()
        {
            return Cache[1207] ?? DecodeAndCache(1207, 54375, 71);
        }

        public static string CachedString1208()
        {
            return Cache[1208] ?? DecodeAndCache(1208, 54446, 80);
        }

        public static string CachedString1209()
        {
            return Cache[1209] ?? DecodeAndCache(1209, 54526, 64);
        }

        public static string CachedString1210()
        {
            return Cache[1210] ?? DecodeAndCache(1210, 54590, 63);
        }

        public static string CachedString1211()
        {
            // Worked steps across three accessors: 54653 plus 5 gives 54658, plus 8 gives 54666,
            // plus 5 gives 54671, the second argument of CachedString1214.
            return Cache[1211] ?? DecodeAndCache(1211, 54653, 5);
        }

        public static string CachedString1212()
        {
            return Cache[1212] ?? DecodeAndCache(1212, 54658, 8);
        }

        public static string CachedString1213()
        {
            return Cache[1213] ?? DecodeAndCache(1213, 54666, 5);
        }

        public static string CachedString1214()
        {
            return Cache[1214] ?? DecodeAndCache(1214, 54671, 21);
        }

        public static string CachedString1215()
        {
            return Cache[1215] ?? DecodeAndCache(1215, 54692, 9);
        }

        public static string CachedString1216()
        {
            // 54701 plus 114 gives 54815 for CachedString1217.
            return Cache[1216] ?? DecodeAndCache(1216, 54701, 114);
        }

        public static string CachedString1217()
        {
            return Cache[1217] ?? DecodeAndCache(1217, 54815, 15);
        }

        public static string CachedString1218()
        {
            return Cache[1218] ?? DecodeAndCache(1218, 54830, 88);
        }

        public static string CachedString1219()
        {
            return Cache[1219] ?? DecodeAndCache(1219, 54918, 79);
        }

        public static string CachedString1220()
        {
            // 54997 plus 101 gives 55098, the second argument of CachedString1221.
            return Cache[1220] ?? DecodeAndCache(1220, 54997, 101);
        }

        public static string CachedString1221()
        {
            return Cache[1221] ?? DecodeAndCache(1221, 55098, 37);
        }

        public static string CachedString1222()
        {
            return Cache[1222] ?? DecodeAndCache(1222, 55135, 59);
        }

        public static string CachedString1223()
        {
            return Cache[1223] ?? DecodeAndCache(1223, 55194, 93);
        }

        public static string CachedString1224()
        {
            return Cache[1224] ?? DecodeAndCache(1224, 55287, 45);
        }

        public static string CachedString1225()
        {
            return Cache[1225] ?? DecodeAndCache(1225, 55332, 17);
        }

        public static string CachedString1226()
        {
            // 55349 plus 150 gives 55499. CachedString1227 and CachedString1228 then both pass 10,
            // reaching 55509 and then 55519.
            return Cache[1226] ?? DecodeAndCache(1226, 55349, 150);
        }

        public static string CachedString1227()
        {
            return Cache[1227] ?? DecodeAndCache(1227, 55499, 10);
        }

        public static string CachedString1228()
        {
            return Cache[1228] ?? DecodeAndCache(1228, 55509, 10);
        }

        public static string CachedString1229()
        {
            // 55519 plus 6 gives 55525 for CachedString1230.
            return Cache[1229] ?? DecodeAndCache(1229, 55519, 6);
        }

        public static string CachedString1230()
        {
            return Cache[1230] ?? DecodeAndCache(1230, 55525, 18);
        }

        public static string CachedString1231()
        {
            return Cache[1231] ?? DecodeAndCache(1231, 55543, 48);
        }

        public static string CachedString1232()
        {
            return Cache[1232] ?? DecodeAndCache(1232, 55591, 43);
        }

        public static string CachedString1233()
        {
            return Cache[1233] ?? DecodeAndCache(1233, 55634, 92);
        }

        public static string CachedString1234()
        {
            return Cache[1234] ?? DecodeAndCache(1234, 55726, 20);
        }

        public static string CachedString1235()
        {
            return Cache[1235] ?? DecodeAndCache(1235, 55746, 71);
        }

        public static string CachedString1236()
        {
            return Cache[1236] ?? DecodeAndCache(1236, 55817, 84);
        }

        public static string CachedString1237()
        {
            return Cache[1237] ?? DecodeAndCache(1237, 55901, 72);
        }

        public static string CachedString1238()
        {
            return Cache[1238] ?? DecodeAndCache(1238, 55973, 9);
        }

        public static string CachedString1239()
        {
            return Cache[1239] ?? DecodeAndCache(1239, 55982, 37);
        }

        public static string CachedString1240()
        {
            return Cache[1240] ?? DecodeAndCache(1240, 56019, 20);
        }

        public static string CachedString1241()
        {
            return Cache[1241] ?? DecodeAndCache(1241, 56039, 12);
        }

        public static string CachedString1242()
        {
            return Cache[1242] ?? DecodeAndCache(1242, 56051, 55);
        }

        public static string CachedString1243()
        {
            // 56106 plus 177 gives 56283, which CachedString1244 passes.
            return Cache[1243] ?? DecodeAndCache(1243, 56106, 177);
        }

        public static string CachedString1244()
        {
            return Cache[1244] ?? DecodeAndCache(1244, 56283, 32);
        }

        public static string CachedString1245()
        {
            return Cache[1245] ?? DecodeAndCache(1245, 56315, 74);
        }

        public static string CachedString1246()
        {
            return Cache[1246] ?? DecodeAndCache(1246, 56389, 71);
        }

        public static string CachedString1247()
        {
            return Cache[1247] ?? DecodeAndCache(1247, 56460, 31);
        }

        public static string CachedString1248()
        {
            // 56491 plus 25 gives 56516, the second argument of CachedString1249.
            return Cache[1248] ?? DecodeAndCache(1248, 56491, 25);
        }

        public static string CachedString1249()
        {
            return Cache[1249] ?? DecodeAndCache(1249, 56516, 21);
        }

        public static string CachedString1250()
        {
            return Cache[1250] ?? DecodeAndCache(1250, 56537, 60);
        }

        public static string CachedString1251()
        {
            return Cache[1251] ?? DecodeAndCache(1251, 56597, 55);
        }

        public static string CachedString1252()
        {
            return Cache[1252] ?? DecodeAndCache(1252, 56652, 38);
        }

        public static string CachedString1253()
        {
            return Cache[1253] ?? DecodeAndCache(1253, 56690, 97);
        }

        public static string CachedString1254()
        {
            return Cache[1254] ?? DecodeAndCache(1254, 56787, 56);
        }

        public static string CachedString1255()
        {
            return Cache[1255] ?? DecodeAndCache(1255, 56843, 44);
        }

        public static string CachedString1256()
        {
            return Cache[1256] ?? DecodeAndCache(1256, 56887, 25);
        }

        public static string CachedString1257()
        {
            // 56912 plus 22 gives 56934 for CachedString1258.
            return Cache[1257] ?? DecodeAndCache(1257, 56912, 22);
        }

        public static string CachedString1258()
        {
            return Cache[1258] ?? DecodeAndCache(1258, 56934, 43);
        }

        public static string CachedString1259()
        {
            return Cache[1259] ?? DecodeAndCache(1259, 56977, 48);
        }

        public static string CachedString1260()
        {
            return Cache[1260] ?? DecodeAndCache(1260, 57025, 67);
        }

        public static string CachedString1261()
        {
            return Cache[1261] ?? DecodeAndCache(1261, 57092, 74);
        }

        public static string CachedString1262()
        {
            return Cache[1262] ?? DecodeAndCache(1262, 57166, 82);
        }

        public static string CachedString1263()
        {
            return Cache[1263] ?? DecodeAndCache(1263, 57248, 66);
        }

        public static string CachedString1264()
        {
            return Cache[1264] ?? DecodeAndCache(1264, 57314, 68);
        }

        public static string CachedString1265()
        {
            return Cache[1265] ?? DecodeAndCache(1265, 57382, 66);
        }

        public static string CachedString1266()
        {
            // 57448 plus 6 gives 57454, and CachedString1267 adds 8 to reach 57462.
            return Cache[1266] ?? DecodeAndCache(1266, 57448, 6);
        }

        public static string CachedString1267()
        {
            return Cache[1267] ?? DecodeAndCache(1267, 57454, 8);
        }

        public static string CachedString1268()
        {
            // 57462 plus 108 gives 57570, the second argument of CachedString1269.
            return Cache[1268] ?? DecodeAndCache(1268, 57462, 108);
        }

        public static string CachedString1269()
        {
            // 57570 plus 79 gives 57649, which the final accessor passes.
            return Cache[1269] ?? DecodeAndCache(1269, 57570, 79);
        }

        /// <summary>
        /// Last accessor in the sequence. 57649 plus 72 gives 57721, and no accessor here passes
        /// that value, so the chain ends at this call. An accessor added after it in the same
        /// pattern would use slot 1271 and start from 57721.
        /// </summary>
        public static string CachedString1270()
        {
            return Cache[1270] ?? DecodeAndCache(1270, 57649, 72);
        }
    }
}
