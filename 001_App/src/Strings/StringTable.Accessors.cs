/*
 * The accessors that the launcher calls beside CachedString1059 to CachedString1270, in the same
 * form: TextN and GetStringN read slot N, the named ones slots 1271 onwards. The offsets into the
 * encoded data are not in this repository, so each passes 0 and 0.
 */
namespace App.Strings
{
    internal partial class StringTable
    {
        public static string Text000()
        {
            return Cache[0] ?? DecodeAndCache(0, 0, 0);
        }

        public static string Text001()
        {
            return Cache[1] ?? DecodeAndCache(1, 0, 0);
        }

        public static string Text002()
        {
            return Cache[2] ?? DecodeAndCache(2, 0, 0);
        }

        public static string Text003()
        {
            return Cache[3] ?? DecodeAndCache(3, 0, 0);
        }

        public static string Text004()
        {
            return Cache[4] ?? DecodeAndCache(4, 0, 0);
        }

        public static string Text005()
        {
            return Cache[5] ?? DecodeAndCache(5, 0, 0);
        }

        public static string Text006()
        {
            return Cache[6] ?? DecodeAndCache(6, 0, 0);
        }

        public static string Text007()
        {
            return Cache[7] ?? DecodeAndCache(7, 0, 0);
        }

        public static string Text008()
        {
            return Cache[8] ?? DecodeAndCache(8, 0, 0);
        }

        public static string Text009()
        {
            return Cache[9] ?? DecodeAndCache(9, 0, 0);
        }

        public static string Text012()
        {
            return Cache[12] ?? DecodeAndCache(12, 0, 0);
        }

        public static string Text016()
        {
            return Cache[16] ?? DecodeAndCache(16, 0, 0);
        }

        public static string Text017()
        {
            return Cache[17] ?? DecodeAndCache(17, 0, 0);
        }

        public static string Text018()
        {
            return Cache[18] ?? DecodeAndCache(18, 0, 0);
        }

        public static string Text019()
        {
            return Cache[19] ?? DecodeAndCache(19, 0, 0);
        }

        public static string Text020()
        {
            return Cache[20] ?? DecodeAndCache(20, 0, 0);
        }

        public static string Text021()
        {
            return Cache[21] ?? DecodeAndCache(21, 0, 0);
        }

        public static string Text022()
        {
            return Cache[22] ?? DecodeAndCache(22, 0, 0);
        }

        public static string Text023()
        {
            return Cache[23] ?? DecodeAndCache(23, 0, 0);
        }

        public static string Text025()
        {
            return Cache[25] ?? DecodeAndCache(25, 0, 0);
        }

        public static string Text027()
        {
            return Cache[27] ?? DecodeAndCache(27, 0, 0);
        }

        public static string Text028()
        {
            return Cache[28] ?? DecodeAndCache(28, 0, 0);
        }

        public static string Text029()
        {
            return Cache[29] ?? DecodeAndCache(29, 0, 0);
        }

        public static string Text030()
        {
            return Cache[30] ?? DecodeAndCache(30, 0, 0);
        }

        public static string Text031()
        {
            return Cache[31] ?? DecodeAndCache(31, 0, 0);
        }

        public static string Text032()
        {
            return Cache[32] ?? DecodeAndCache(32, 0, 0);
        }

        public static string Text033()
        {
            return Cache[33] ?? DecodeAndCache(33, 0, 0);
        }

        public static string Text034()
        {
            return Cache[34] ?? DecodeAndCache(34, 0, 0);
        }

        public static string Text036()
        {
            return Cache[36] ?? DecodeAndCache(36, 0, 0);
        }

        public static string Text038()
        {
            return Cache[38] ?? DecodeAndCache(38, 0, 0);
        }

        public static string Text039()
        {
            return Cache[39] ?? DecodeAndCache(39, 0, 0);
        }

        public static string Text042()
        {
            return Cache[42] ?? DecodeAndCache(42, 0, 0);
        }

        public static string Text047()
        {
            return Cache[47] ?? DecodeAndCache(47, 0, 0);
        }

        public static string Text049()
        {
            return Cache[49] ?? DecodeAndCache(49, 0, 0);
        }

        public static string Text050()
        {
            return Cache[50] ?? DecodeAndCache(50, 0, 0);
        }

        public static string Text077()
        {
            return Cache[77] ?? DecodeAndCache(77, 0, 0);
        }

        public static string Text078()
        {
            return Cache[78] ?? DecodeAndCache(78, 0, 0);
        }

        public static string Text079()
        {
            return Cache[79] ?? DecodeAndCache(79, 0, 0);
        }

        public static string Text080()
        {
            return Cache[80] ?? DecodeAndCache(80, 0, 0);
        }

        public static string Text081()
        {
            return Cache[81] ?? DecodeAndCache(81, 0, 0);
        }

        public static string Text082()
        {
            return Cache[82] ?? DecodeAndCache(82, 0, 0);
        }

        public static string Text083()
        {
            return Cache[83] ?? DecodeAndCache(83, 0, 0);
        }

        public static string Text084()
        {
            return Cache[84] ?? DecodeAndCache(84, 0, 0);
        }

        public static string Text085()
        {
            return Cache[85] ?? DecodeAndCache(85, 0, 0);
        }

        public static string Text086()
        {
            return Cache[86] ?? DecodeAndCache(86, 0, 0);
        }

        public static string Text087()
        {
            return Cache[87] ?? DecodeAndCache(87, 0, 0);
        }

        public static string Text088()
        {
            return Cache[88] ?? DecodeAndCache(88, 0, 0);
        }

        public static string Text089()
        {
            return Cache[89] ?? DecodeAndCache(89, 0, 0);
        }

        public static string Text090()
        {
            return Cache[90] ?? DecodeAndCache(90, 0, 0);
        }

        public static string Text091()
        {
            return Cache[91] ?? DecodeAndCache(91, 0, 0);
        }

        public static string Text093()
        {
            return Cache[93] ?? DecodeAndCache(93, 0, 0);
        }

        public static string Text094()
        {
            return Cache[94] ?? DecodeAndCache(94, 0, 0);
        }

        public static string Text095()
        {
            return Cache[95] ?? DecodeAndCache(95, 0, 0);
        }

        public static string Text096()
        {
            return Cache[96] ?? DecodeAndCache(96, 0, 0);
        }

        public static string Text097()
        {
            return Cache[97] ?? DecodeAndCache(97, 0, 0);
        }

        public static string Text098()
        {
            return Cache[98] ?? DecodeAndCache(98, 0, 0);
        }

        public static string Text099()
        {
            return Cache[99] ?? DecodeAndCache(99, 0, 0);
        }

        public static string Text100()
        {
            return Cache[100] ?? DecodeAndCache(100, 0, 0);
        }

        public static string Text101()
        {
            return Cache[101] ?? DecodeAndCache(101, 0, 0);
        }

        public static string Text102()
        {
            return Cache[102] ?? DecodeAndCache(102, 0, 0);
        }

        public static string Text103()
        {
            return Cache[103] ?? DecodeAndCache(103, 0, 0);
        }

        public static string Text104()
        {
            return Cache[104] ?? DecodeAndCache(104, 0, 0);
        }

        public static string Text105()
        {
            return Cache[105] ?? DecodeAndCache(105, 0, 0);
        }

        public static string Text106()
        {
            return Cache[106] ?? DecodeAndCache(106, 0, 0);
        }

        public static string Text107()
        {
            return Cache[107] ?? DecodeAndCache(107, 0, 0);
        }

        public static string Text108()
        {
            return Cache[108] ?? DecodeAndCache(108, 0, 0);
        }

        public static string Text109()
        {
            return Cache[109] ?? DecodeAndCache(109, 0, 0);
        }

        public static string Text110()
        {
            return Cache[110] ?? DecodeAndCache(110, 0, 0);
        }

        public static string Text111()
        {
            return Cache[111] ?? DecodeAndCache(111, 0, 0);
        }

        public static string Text112()
        {
            return Cache[112] ?? DecodeAndCache(112, 0, 0);
        }

        public static string Text113()
        {
            return Cache[113] ?? DecodeAndCache(113, 0, 0);
        }

        public static string Text114()
        {
            return Cache[114] ?? DecodeAndCache(114, 0, 0);
        }

        public static string Text115()
        {
            return Cache[115] ?? DecodeAndCache(115, 0, 0);
        }

        public static string Text116()
        {
            return Cache[116] ?? DecodeAndCache(116, 0, 0);
        }

        public static string Text117()
        {
            return Cache[117] ?? DecodeAndCache(117, 0, 0);
        }

        public static string Text118()
        {
            return Cache[118] ?? DecodeAndCache(118, 0, 0);
        }

        public static string Text119()
        {
            return Cache[119] ?? DecodeAndCache(119, 0, 0);
        }

        public static string Text120()
        {
            return Cache[120] ?? DecodeAndCache(120, 0, 0);
        }

        public static string Text121()
        {
            return Cache[121] ?? DecodeAndCache(121, 0, 0);
        }

        public static string Text122()
        {
            return Cache[122] ?? DecodeAndCache(122, 0, 0);
        }

        public static string Text123()
        {
            return Cache[123] ?? DecodeAndCache(123, 0, 0);
        }

        public static string Text124()
        {
            return Cache[124] ?? DecodeAndCache(124, 0, 0);
        }

        public static string Text125()
        {
            return Cache[125] ?? DecodeAndCache(125, 0, 0);
        }

        public static string Text126()
        {
            return Cache[126] ?? DecodeAndCache(126, 0, 0);
        }

        public static string Text127()
        {
            return Cache[127] ?? DecodeAndCache(127, 0, 0);
        }

        public static string Text128()
        {
            return Cache[128] ?? DecodeAndCache(128, 0, 0);
        }

        public static string Text129()
        {
            return Cache[129] ?? DecodeAndCache(129, 0, 0);
        }

        public static string Text130()
        {
            return Cache[130] ?? DecodeAndCache(130, 0, 0);
        }

        public static string Text131()
        {
            return Cache[131] ?? DecodeAndCache(131, 0, 0);
        }

        public static string Text132()
        {
            return Cache[132] ?? DecodeAndCache(132, 0, 0);
        }

        public static string Text133()
        {
            return Cache[133] ?? DecodeAndCache(133, 0, 0);
        }

        public static string Text134()
        {
            return Cache[134] ?? DecodeAndCache(134, 0, 0);
        }

        public static string Text135()
        {
            return Cache[135] ?? DecodeAndCache(135, 0, 0);
        }

        public static string Text136()
        {
            return Cache[136] ?? DecodeAndCache(136, 0, 0);
        }

        public static string Text137()
        {
            return Cache[137] ?? DecodeAndCache(137, 0, 0);
        }

        public static string Text138()
        {
            return Cache[138] ?? DecodeAndCache(138, 0, 0);
        }

        public static string Text139()
        {
            return Cache[139] ?? DecodeAndCache(139, 0, 0);
        }

        public static string Text140()
        {
            return Cache[140] ?? DecodeAndCache(140, 0, 0);
        }

        public static string Text141()
        {
            return Cache[141] ?? DecodeAndCache(141, 0, 0);
        }

        public static string Text142()
        {
            return Cache[142] ?? DecodeAndCache(142, 0, 0);
        }

        public static string Text143()
        {
            return Cache[143] ?? DecodeAndCache(143, 0, 0);
        }

        public static string Text166()
        {
            return Cache[166] ?? DecodeAndCache(166, 0, 0);
        }

        public static string Text172()
        {
            return Cache[172] ?? DecodeAndCache(172, 0, 0);
        }

        public static string Text173()
        {
            return Cache[173] ?? DecodeAndCache(173, 0, 0);
        }

        public static string Text174()
        {
            return Cache[174] ?? DecodeAndCache(174, 0, 0);
        }

        public static string Text175()
        {
            return Cache[175] ?? DecodeAndCache(175, 0, 0);
        }

        public static string Text176()
        {
            return Cache[176] ?? DecodeAndCache(176, 0, 0);
        }

        public static string Text177()
        {
            return Cache[177] ?? DecodeAndCache(177, 0, 0);
        }

        public static string Text178()
        {
            return Cache[178] ?? DecodeAndCache(178, 0, 0);
        }

        public static string Text179()
        {
            return Cache[179] ?? DecodeAndCache(179, 0, 0);
        }

        public static string Text180()
        {
            return Cache[180] ?? DecodeAndCache(180, 0, 0);
        }

        public static string Text181()
        {
            return Cache[181] ?? DecodeAndCache(181, 0, 0);
        }

        public static string Text182()
        {
            return Cache[182] ?? DecodeAndCache(182, 0, 0);
        }

        public static string Text183()
        {
            return Cache[183] ?? DecodeAndCache(183, 0, 0);
        }

        public static string Text184()
        {
            return Cache[184] ?? DecodeAndCache(184, 0, 0);
        }

        public static string Text185()
        {
            return Cache[185] ?? DecodeAndCache(185, 0, 0);
        }

        public static string Text186()
        {
            return Cache[186] ?? DecodeAndCache(186, 0, 0);
        }

        public static string Text187()
        {
            return Cache[187] ?? DecodeAndCache(187, 0, 0);
        }

        public static string Text188()
        {
            return Cache[188] ?? DecodeAndCache(188, 0, 0);
        }

        public static string Text189()
        {
            return Cache[189] ?? DecodeAndCache(189, 0, 0);
        }

        public static string Text190()
        {
            return Cache[190] ?? DecodeAndCache(190, 0, 0);
        }

        public static string Text191()
        {
            return Cache[191] ?? DecodeAndCache(191, 0, 0);
        }

        public static string Text192()
        {
            return Cache[192] ?? DecodeAndCache(192, 0, 0);
        }

        public static string Text193()
        {
            return Cache[193] ?? DecodeAndCache(193, 0, 0);
        }

        public static string Text194()
        {
            return Cache[194] ?? DecodeAndCache(194, 0, 0);
        }

        public static string Text195()
        {
            return Cache[195] ?? DecodeAndCache(195, 0, 0);
        }

        public static string Text196()
        {
            return Cache[196] ?? DecodeAndCache(196, 0, 0);
        }

        public static string Text197()
        {
            return Cache[197] ?? DecodeAndCache(197, 0, 0);
        }

        public static string Text198()
        {
            return Cache[198] ?? DecodeAndCache(198, 0, 0);
        }

        public static string Text199()
        {
            return Cache[199] ?? DecodeAndCache(199, 0, 0);
        }

        public static string Text200()
        {
            return Cache[200] ?? DecodeAndCache(200, 0, 0);
        }

        public static string Text201()
        {
            return Cache[201] ?? DecodeAndCache(201, 0, 0);
        }

        public static string Text202()
        {
            return Cache[202] ?? DecodeAndCache(202, 0, 0);
        }

        public static string Text203()
        {
            return Cache[203] ?? DecodeAndCache(203, 0, 0);
        }

        public static string Text204()
        {
            return Cache[204] ?? DecodeAndCache(204, 0, 0);
        }

        public static string Text205()
        {
            return Cache[205] ?? DecodeAndCache(205, 0, 0);
        }

        public static string Text206()
        {
            return Cache[206] ?? DecodeAndCache(206, 0, 0);
        }

        public static string Text207()
        {
            return Cache[207] ?? DecodeAndCache(207, 0, 0);
        }

        public static string Text208()
        {
            return Cache[208] ?? DecodeAndCache(208, 0, 0);
        }

        public static string Text209()
        {
            return Cache[209] ?? DecodeAndCache(209, 0, 0);
        }

        public static string Text210()
        {
            return Cache[210] ?? DecodeAndCache(210, 0, 0);
        }

        public static string Text211()
        {
            return Cache[211] ?? DecodeAndCache(211, 0, 0);
        }

        public static string Text212()
        {
            return Cache[212] ?? DecodeAndCache(212, 0, 0);
        }

        public static string Text213()
        {
            return Cache[213] ?? DecodeAndCache(213, 0, 0);
        }

        public static string Text214()
        {
            return Cache[214] ?? DecodeAndCache(214, 0, 0);
        }

        public static string Text215()
        {
            return Cache[215] ?? DecodeAndCache(215, 0, 0);
        }

        public static string Text216()
        {
            return Cache[216] ?? DecodeAndCache(216, 0, 0);
        }

        public static string Text217()
        {
            return Cache[217] ?? DecodeAndCache(217, 0, 0);
        }

        public static string Text218()
        {
            return Cache[218] ?? DecodeAndCache(218, 0, 0);
        }

        public static string Text219()
        {
            return Cache[219] ?? DecodeAndCache(219, 0, 0);
        }

        public static string Text220()
        {
            return Cache[220] ?? DecodeAndCache(220, 0, 0);
        }

        public static string Text221()
        {
            return Cache[221] ?? DecodeAndCache(221, 0, 0);
        }

        public static string Text222()
        {
            return Cache[222] ?? DecodeAndCache(222, 0, 0);
        }

        public static string Text223()
        {
            return Cache[223] ?? DecodeAndCache(223, 0, 0);
        }

        public static string Text224()
        {
            return Cache[224] ?? DecodeAndCache(224, 0, 0);
        }

        public static string Text225()
        {
            return Cache[225] ?? DecodeAndCache(225, 0, 0);
        }

        public static string Text226()
        {
            return Cache[226] ?? DecodeAndCache(226, 0, 0);
        }

        public static string Text227()
        {
            return Cache[227] ?? DecodeAndCache(227, 0, 0);
        }

        public static string Text228()
        {
            return Cache[228] ?? DecodeAndCache(228, 0, 0);
        }

        public static string Text229()
        {
            return Cache[229] ?? DecodeAndCache(229, 0, 0);
        }

        public static string Text230()
        {
            return Cache[230] ?? DecodeAndCache(230, 0, 0);
        }

        public static string Text231()
        {
            return Cache[231] ?? DecodeAndCache(231, 0, 0);
        }

        public static string Text232()
        {
            return Cache[232] ?? DecodeAndCache(232, 0, 0);
        }

        public static string Text233()
        {
            return Cache[233] ?? DecodeAndCache(233, 0, 0);
        }

        public static string Text234()
        {
            return Cache[234] ?? DecodeAndCache(234, 0, 0);
        }

        public static string Text235()
        {
            return Cache[235] ?? DecodeAndCache(235, 0, 0);
        }

        public static string Text236()
        {
            return Cache[236] ?? DecodeAndCache(236, 0, 0);
        }

        public static string Text237()
        {
            return Cache[237] ?? DecodeAndCache(237, 0, 0);
        }

        public static string Text240()
        {
            return Cache[240] ?? DecodeAndCache(240, 0, 0);
        }

        public static string Text241()
        {
            return Cache[241] ?? DecodeAndCache(241, 0, 0);
        }

        public static string Text242()
        {
            return Cache[242] ?? DecodeAndCache(242, 0, 0);
        }

        public static string Text243()
        {
            return Cache[243] ?? DecodeAndCache(243, 0, 0);
        }

        public static string Text244()
        {
            return Cache[244] ?? DecodeAndCache(244, 0, 0);
        }

        public static string Text245()
        {
            return Cache[245] ?? DecodeAndCache(245, 0, 0);
        }

        public static string Text246()
        {
            return Cache[246] ?? DecodeAndCache(246, 0, 0);
        }

        public static string Text247()
        {
            return Cache[247] ?? DecodeAndCache(247, 0, 0);
        }

        public static string Text249()
        {
            return Cache[249] ?? DecodeAndCache(249, 0, 0);
        }

        public static string Text252()
        {
            return Cache[252] ?? DecodeAndCache(252, 0, 0);
        }

        public static string Text253()
        {
            return Cache[253] ?? DecodeAndCache(253, 0, 0);
        }

        public static string Text254()
        {
            return Cache[254] ?? DecodeAndCache(254, 0, 0);
        }

        public static string Text255()
        {
            return Cache[255] ?? DecodeAndCache(255, 0, 0);
        }

        public static string Text256()
        {
            return Cache[256] ?? DecodeAndCache(256, 0, 0);
        }

        public static string Text257()
        {
            return Cache[257] ?? DecodeAndCache(257, 0, 0);
        }

        public static string Text258()
        {
            return Cache[258] ?? DecodeAndCache(258, 0, 0);
        }

        public static string Text259()
        {
            return Cache[259] ?? DecodeAndCache(259, 0, 0);
        }

        public static string Text260()
        {
            return Cache[260] ?? DecodeAndCache(260, 0, 0);
        }

        public static string Text261()
        {
            return Cache[261] ?? DecodeAndCache(261, 0, 0);
        }

        public static string Text262()
        {
            return Cache[262] ?? DecodeAndCache(262, 0, 0);
        }

        public static string Text263()
        {
            return Cache[263] ?? DecodeAndCache(263, 0, 0);
        }

        public static string Text264()
        {
            return Cache[264] ?? DecodeAndCache(264, 0, 0);
        }

        public static string Text265()
        {
            return Cache[265] ?? DecodeAndCache(265, 0, 0);
        }

        public static string Text266()
        {
            return Cache[266] ?? DecodeAndCache(266, 0, 0);
        }

        public static string Text267()
        {
            return Cache[267] ?? DecodeAndCache(267, 0, 0);
        }

        public static string Text268()
        {
            return Cache[268] ?? DecodeAndCache(268, 0, 0);
        }

        public static string Text269()
        {
            return Cache[269] ?? DecodeAndCache(269, 0, 0);
        }

        public static string Text270()
        {
            return Cache[270] ?? DecodeAndCache(270, 0, 0);
        }

        public static string Text271()
        {
            return Cache[271] ?? DecodeAndCache(271, 0, 0);
        }

        public static string Text272()
        {
            return Cache[272] ?? DecodeAndCache(272, 0, 0);
        }

        public static string Text273()
        {
            return Cache[273] ?? DecodeAndCache(273, 0, 0);
        }

        public static string Text274()
        {
            return Cache[274] ?? DecodeAndCache(274, 0, 0);
        }

        public static string Text275()
        {
            return Cache[275] ?? DecodeAndCache(275, 0, 0);
        }

        public static string Text276()
        {
            return Cache[276] ?? DecodeAndCache(276, 0, 0);
        }

        public static string Text277()
        {
            return Cache[277] ?? DecodeAndCache(277, 0, 0);
        }

        public static string Text278()
        {
            return Cache[278] ?? DecodeAndCache(278, 0, 0);
        }

        public static string Text279()
        {
            return Cache[279] ?? DecodeAndCache(279, 0, 0);
        }

        public static string Text280()
        {
            return Cache[280] ?? DecodeAndCache(280, 0, 0);
        }

        public static string Text281()
        {
            return Cache[281] ?? DecodeAndCache(281, 0, 0);
        }

        public static string Text282()
        {
            return Cache[282] ?? DecodeAndCache(282, 0, 0);
        }

        public static string Text283()
        {
            return Cache[283] ?? DecodeAndCache(283, 0, 0);
        }

        public static string Text284()
        {
            return Cache[284] ?? DecodeAndCache(284, 0, 0);
        }

        public static string Text285()
        {
            return Cache[285] ?? DecodeAndCache(285, 0, 0);
        }

        public static string Text286()
        {
            return Cache[286] ?? DecodeAndCache(286, 0, 0);
        }

        public static string Text287()
        {
            return Cache[287] ?? DecodeAndCache(287, 0, 0);
        }

        public static string Text288()
        {
            return Cache[288] ?? DecodeAndCache(288, 0, 0);
        }

        public static string Text289()
        {
            return Cache[289] ?? DecodeAndCache(289, 0, 0);
        }

        public static string Text290()
        {
            return Cache[290] ?? DecodeAndCache(290, 0, 0);
        }

        public static string Text291()
        {
            return Cache[291] ?? DecodeAndCache(291, 0, 0);
        }

        public static string Text292()
        {
            return Cache[292] ?? DecodeAndCache(292, 0, 0);
        }

        public static string Text293()
        {
            return Cache[293] ?? DecodeAndCache(293, 0, 0);
        }

        public static string Text294()
        {
            return Cache[294] ?? DecodeAndCache(294, 0, 0);
        }

        public static string Text295()
        {
            return Cache[295] ?? DecodeAndCache(295, 0, 0);
        }

        public static string Text296()
        {
            return Cache[296] ?? DecodeAndCache(296, 0, 0);
        }

        public static string Text297()
        {
            return Cache[297] ?? DecodeAndCache(297, 0, 0);
        }

        public static string Text298()
        {
            return Cache[298] ?? DecodeAndCache(298, 0, 0);
        }

        public static string Text299()
        {
            return Cache[299] ?? DecodeAndCache(299, 0, 0);
        }

        public static string Text300()
        {
            return Cache[300] ?? DecodeAndCache(300, 0, 0);
        }

        public static string Text301()
        {
            return Cache[301] ?? DecodeAndCache(301, 0, 0);
        }

        public static string Text302()
        {
            return Cache[302] ?? DecodeAndCache(302, 0, 0);
        }

        public static string Text303()
        {
            return Cache[303] ?? DecodeAndCache(303, 0, 0);
        }

        public static string Text304()
        {
            return Cache[304] ?? DecodeAndCache(304, 0, 0);
        }

        public static string Text305()
        {
            return Cache[305] ?? DecodeAndCache(305, 0, 0);
        }

        public static string Text306()
        {
            return Cache[306] ?? DecodeAndCache(306, 0, 0);
        }

        public static string Text307()
        {
            return Cache[307] ?? DecodeAndCache(307, 0, 0);
        }

        public static string Text308()
        {
            return Cache[308] ?? DecodeAndCache(308, 0, 0);
        }

        public static string Text309()
        {
            return Cache[309] ?? DecodeAndCache(309, 0, 0);
        }

        public static string Text310()
        {
            return Cache[310] ?? DecodeAndCache(310, 0, 0);
        }

        public static string Text311()
        {
            return Cache[311] ?? DecodeAndCache(311, 0, 0);
        }

        public static string Text312()
        {
            return Cache[312] ?? DecodeAndCache(312, 0, 0);
        }

        public static string Text313()
        {
            return Cache[313] ?? DecodeAndCache(313, 0, 0);
        }

        public static string Text314()
        {
            return Cache[314] ?? DecodeAndCache(314, 0, 0);
        }

        public static string Text315()
        {
            return Cache[315] ?? DecodeAndCache(315, 0, 0);
        }

        public static string Text316()
        {
            return Cache[316] ?? DecodeAndCache(316, 0, 0);
        }

        public static string Text328()
        {
            return Cache[328] ?? DecodeAndCache(328, 0, 0);
        }

        public static string Text329()
        {
            return Cache[329] ?? DecodeAndCache(329, 0, 0);
        }

        public static string Text330()
        {
            return Cache[330] ?? DecodeAndCache(330, 0, 0);
        }

        public static string Text331()
        {
            return Cache[331] ?? DecodeAndCache(331, 0, 0);
        }

        public static string Text332()
        {
            return Cache[332] ?? DecodeAndCache(332, 0, 0);
        }

        public static string GetString357()
        {
            return Cache[357] ?? DecodeAndCache(357, 0, 0);
        }

        public static string GetString397()
        {
            return Cache[397] ?? DecodeAndCache(397, 0, 0);
        }

        public static string GetString526()
        {
            return Cache[526] ?? DecodeAndCache(526, 0, 0);
        }

        public static string GetString537()
        {
            return Cache[537] ?? DecodeAndCache(537, 0, 0);
        }

        public static string GetString538()
        {
            return Cache[538] ?? DecodeAndCache(538, 0, 0);
        }

        public static string GetString541()
        {
            return Cache[541] ?? DecodeAndCache(541, 0, 0);
        }

        public static string GetString542()
        {
            return Cache[542] ?? DecodeAndCache(542, 0, 0);
        }

        public static string GetString543()
        {
            return Cache[543] ?? DecodeAndCache(543, 0, 0);
        }

        public static string GetString544()
        {
            return Cache[544] ?? DecodeAndCache(544, 0, 0);
        }

        public static string GetString545()
        {
            return Cache[545] ?? DecodeAndCache(545, 0, 0);
        }

        public static string GetString546()
        {
            return Cache[546] ?? DecodeAndCache(546, 0, 0);
        }

        public static string GetString547()
        {
            return Cache[547] ?? DecodeAndCache(547, 0, 0);
        }

        public static string GetString548()
        {
            return Cache[548] ?? DecodeAndCache(548, 0, 0);
        }

        public static string GetString549()
        {
            return Cache[549] ?? DecodeAndCache(549, 0, 0);
        }

        public static string GetString550()
        {
            return Cache[550] ?? DecodeAndCache(550, 0, 0);
        }

        public static string GetString571()
        {
            return Cache[571] ?? DecodeAndCache(571, 0, 0);
        }

        public static string GetString572()
        {
            return Cache[572] ?? DecodeAndCache(572, 0, 0);
        }

        public static string GetString573()
        {
            return Cache[573] ?? DecodeAndCache(573, 0, 0);
        }

        public static string GetString574()
        {
            return Cache[574] ?? DecodeAndCache(574, 0, 0);
        }

        public static string GetString575()
        {
            return Cache[575] ?? DecodeAndCache(575, 0, 0);
        }

        public static string GetString576()
        {
            return Cache[576] ?? DecodeAndCache(576, 0, 0);
        }

        public static string GetString577()
        {
            return Cache[577] ?? DecodeAndCache(577, 0, 0);
        }

        public static string GetString578()
        {
            return Cache[578] ?? DecodeAndCache(578, 0, 0);
        }

        public static string GetString579()
        {
            return Cache[579] ?? DecodeAndCache(579, 0, 0);
        }

        public static string GetString580()
        {
            return Cache[580] ?? DecodeAndCache(580, 0, 0);
        }

        public static string GetString581()
        {
            return Cache[581] ?? DecodeAndCache(581, 0, 0);
        }

        public static string GetString582()
        {
            return Cache[582] ?? DecodeAndCache(582, 0, 0);
        }

        public static string GetString583()
        {
            return Cache[583] ?? DecodeAndCache(583, 0, 0);
        }

        public static string GetString584()
        {
            return Cache[584] ?? DecodeAndCache(584, 0, 0);
        }

        public static string GetString585()
        {
            return Cache[585] ?? DecodeAndCache(585, 0, 0);
        }

        public static string GetString586()
        {
            return Cache[586] ?? DecodeAndCache(586, 0, 0);
        }

        public static string GetString587()
        {
            return Cache[587] ?? DecodeAndCache(587, 0, 0);
        }

        public static string GetString588()
        {
            return Cache[588] ?? DecodeAndCache(588, 0, 0);
        }

        public static string GetString589()
        {
            return Cache[589] ?? DecodeAndCache(589, 0, 0);
        }

        public static string GetString590()
        {
            return Cache[590] ?? DecodeAndCache(590, 0, 0);
        }

        public static string GetString591()
        {
            return Cache[591] ?? DecodeAndCache(591, 0, 0);
        }

        public static string GetString592()
        {
            return Cache[592] ?? DecodeAndCache(592, 0, 0);
        }

        public static string GetString593()
        {
            return Cache[593] ?? DecodeAndCache(593, 0, 0);
        }

        public static string GetString594()
        {
            return Cache[594] ?? DecodeAndCache(594, 0, 0);
        }

        public static string GetString595()
        {
            return Cache[595] ?? DecodeAndCache(595, 0, 0);
        }

        public static string GetString596()
        {
            return Cache[596] ?? DecodeAndCache(596, 0, 0);
        }

        public static string GetString597()
        {
            return Cache[597] ?? DecodeAndCache(597, 0, 0);
        }

        public static string GetString598()
        {
            return Cache[598] ?? DecodeAndCache(598, 0, 0);
        }

        public static string GetString599()
        {
            return Cache[599] ?? DecodeAndCache(599, 0, 0);
        }

        public static string GetString600()
        {
            return Cache[600] ?? DecodeAndCache(600, 0, 0);
        }

        public static string GetString601()
        {
            return Cache[601] ?? DecodeAndCache(601, 0, 0);
        }

        public static string GetString602()
        {
            return Cache[602] ?? DecodeAndCache(602, 0, 0);
        }

        public static string GetString603()
        {
            return Cache[603] ?? DecodeAndCache(603, 0, 0);
        }

        public static string GetString610()
        {
            return Cache[610] ?? DecodeAndCache(610, 0, 0);
        }

        public static string GetString615()
        {
            return Cache[615] ?? DecodeAndCache(615, 0, 0);
        }

        public static string GetString619()
        {
            return Cache[619] ?? DecodeAndCache(619, 0, 0);
        }

        public static string GetString620()
        {
            return Cache[620] ?? DecodeAndCache(620, 0, 0);
        }

        public static string GetString628()
        {
            return Cache[628] ?? DecodeAndCache(628, 0, 0);
        }

        public static string GetString630()
        {
            return Cache[630] ?? DecodeAndCache(630, 0, 0);
        }

        public static string GetString631()
        {
            return Cache[631] ?? DecodeAndCache(631, 0, 0);
        }

        public static string GetString632()
        {
            return Cache[632] ?? DecodeAndCache(632, 0, 0);
        }

        public static string GetString633()
        {
            return Cache[633] ?? DecodeAndCache(633, 0, 0);
        }

        public static string GetString634()
        {
            return Cache[634] ?? DecodeAndCache(634, 0, 0);
        }

        public static string GetString635()
        {
            return Cache[635] ?? DecodeAndCache(635, 0, 0);
        }

        public static string GetString636()
        {
            return Cache[636] ?? DecodeAndCache(636, 0, 0);
        }

        public static string GetString637()
        {
            return Cache[637] ?? DecodeAndCache(637, 0, 0);
        }

        public static string GetString638()
        {
            return Cache[638] ?? DecodeAndCache(638, 0, 0);
        }

        public static string GetString639()
        {
            return Cache[639] ?? DecodeAndCache(639, 0, 0);
        }

        public static string GetString640()
        {
            return Cache[640] ?? DecodeAndCache(640, 0, 0);
        }

        public static string GetString641()
        {
            return Cache[641] ?? DecodeAndCache(641, 0, 0);
        }

        public static string GetString642()
        {
            return Cache[642] ?? DecodeAndCache(642, 0, 0);
        }

        public static string GetString643()
        {
            return Cache[643] ?? DecodeAndCache(643, 0, 0);
        }

        public static string GetString644()
        {
            return Cache[644] ?? DecodeAndCache(644, 0, 0);
        }

        public static string GetString645()
        {
            return Cache[645] ?? DecodeAndCache(645, 0, 0);
        }

        public static string GetString646()
        {
            return Cache[646] ?? DecodeAndCache(646, 0, 0);
        }

        public static string GetString647()
        {
            return Cache[647] ?? DecodeAndCache(647, 0, 0);
        }

        public static string GetString648()
        {
            return Cache[648] ?? DecodeAndCache(648, 0, 0);
        }

        public static string GetString649()
        {
            return Cache[649] ?? DecodeAndCache(649, 0, 0);
        }

        public static string GetString650()
        {
            return Cache[650] ?? DecodeAndCache(650, 0, 0);
        }

        public static string GetString651()
        {
            return Cache[651] ?? DecodeAndCache(651, 0, 0);
        }

        public static string GetString652()
        {
            return Cache[652] ?? DecodeAndCache(652, 0, 0);
        }

        public static string GetString653()
        {
            return Cache[653] ?? DecodeAndCache(653, 0, 0);
        }

        public static string GetString654()
        {
            return Cache[654] ?? DecodeAndCache(654, 0, 0);
        }

        public static string GetString655()
        {
            return Cache[655] ?? DecodeAndCache(655, 0, 0);
        }

        public static string GetString656()
        {
            return Cache[656] ?? DecodeAndCache(656, 0, 0);
        }

        public static string GetString657()
        {
            return Cache[657] ?? DecodeAndCache(657, 0, 0);
        }

        public static string GetString658()
        {
            return Cache[658] ?? DecodeAndCache(658, 0, 0);
        }

        public static string GetString659()
        {
            return Cache[659] ?? DecodeAndCache(659, 0, 0);
        }

        public static string GetString660()
        {
            return Cache[660] ?? DecodeAndCache(660, 0, 0);
        }

        public static string GetString661()
        {
            return Cache[661] ?? DecodeAndCache(661, 0, 0);
        }

        public static string GetString662()
        {
            return Cache[662] ?? DecodeAndCache(662, 0, 0);
        }

        public static string GetString663()
        {
            return Cache[663] ?? DecodeAndCache(663, 0, 0);
        }

        public static string GetString664()
        {
            return Cache[664] ?? DecodeAndCache(664, 0, 0);
        }

        public static string GetString665()
        {
            return Cache[665] ?? DecodeAndCache(665, 0, 0);
        }

        public static string GetString666()
        {
            return Cache[666] ?? DecodeAndCache(666, 0, 0);
        }

        public static string GetString667()
        {
            return Cache[667] ?? DecodeAndCache(667, 0, 0);
        }

        public static string GetString668()
        {
            return Cache[668] ?? DecodeAndCache(668, 0, 0);
        }

        public static string GetString669()
        {
            return Cache[669] ?? DecodeAndCache(669, 0, 0);
        }

        public static string GetString670()
        {
            return Cache[670] ?? DecodeAndCache(670, 0, 0);
        }

        public static string GetString671()
        {
            return Cache[671] ?? DecodeAndCache(671, 0, 0);
        }

        public static string GetString672()
        {
            return Cache[672] ?? DecodeAndCache(672, 0, 0);
        }

        public static string GetString673()
        {
            return Cache[673] ?? DecodeAndCache(673, 0, 0);
        }

        public static string GetString674()
        {
            return Cache[674] ?? DecodeAndCache(674, 0, 0);
        }

        public static string GetString675()
        {
            return Cache[675] ?? DecodeAndCache(675, 0, 0);
        }

        public static string GetString676()
        {
            return Cache[676] ?? DecodeAndCache(676, 0, 0);
        }

        public static string GetString677()
        {
            return Cache[677] ?? DecodeAndCache(677, 0, 0);
        }

        public static string GetString678()
        {
            return Cache[678] ?? DecodeAndCache(678, 0, 0);
        }

        public static string GetString679()
        {
            return Cache[679] ?? DecodeAndCache(679, 0, 0);
        }

        public static string GetString680()
        {
            return Cache[680] ?? DecodeAndCache(680, 0, 0);
        }

        public static string GetString681()
        {
            return Cache[681] ?? DecodeAndCache(681, 0, 0);
        }

        public static string GetString682()
        {
            return Cache[682] ?? DecodeAndCache(682, 0, 0);
        }

        public static string GetString713()
        {
            return Cache[713] ?? DecodeAndCache(713, 0, 0);
        }

        public static string GetString714()
        {
            return Cache[714] ?? DecodeAndCache(714, 0, 0);
        }

        public static string GetString715()
        {
            return Cache[715] ?? DecodeAndCache(715, 0, 0);
        }

        public static string GetString716()
        {
            return Cache[716] ?? DecodeAndCache(716, 0, 0);
        }

        public static string GetString717()
        {
            return Cache[717] ?? DecodeAndCache(717, 0, 0);
        }

        public static string GetString718()
        {
            return Cache[718] ?? DecodeAndCache(718, 0, 0);
        }

        public static string GetString719()
        {
            return Cache[719] ?? DecodeAndCache(719, 0, 0);
        }

        public static string GetString720()
        {
            return Cache[720] ?? DecodeAndCache(720, 0, 0);
        }

        public static string GetString721()
        {
            return Cache[721] ?? DecodeAndCache(721, 0, 0);
        }

        public static string GetString722()
        {
            return Cache[722] ?? DecodeAndCache(722, 0, 0);
        }

        public static string GetString723()
        {
            return Cache[723] ?? DecodeAndCache(723, 0, 0);
        }

        public static string GetString724()
        {
            return Cache[724] ?? DecodeAndCache(724, 0, 0);
        }

        public static string GetString725()
        {
            return Cache[725] ?? DecodeAndCache(725, 0, 0);
        }

        public static string GetString726()
        {
            return Cache[726] ?? DecodeAndCache(726, 0, 0);
        }

        public static string GetString727()
        {
            return Cache[727] ?? DecodeAndCache(727, 0, 0);
        }

        public static string GetString728()
        {
            return Cache[728] ?? DecodeAndCache(728, 0, 0);
        }

        public static string GetString729()
        {
            return Cache[729] ?? DecodeAndCache(729, 0, 0);
        }

        public static string GetString730()
        {
            return Cache[730] ?? DecodeAndCache(730, 0, 0);
        }

        public static string GetString731()
        {
            return Cache[731] ?? DecodeAndCache(731, 0, 0);
        }

        public static string GetString732()
        {
            return Cache[732] ?? DecodeAndCache(732, 0, 0);
        }

        public static string GetString733()
        {
            return Cache[733] ?? DecodeAndCache(733, 0, 0);
        }

        public static string GetString734()
        {
            return Cache[734] ?? DecodeAndCache(734, 0, 0);
        }

        public static string GetString735()
        {
            return Cache[735] ?? DecodeAndCache(735, 0, 0);
        }

        public static string GetString736()
        {
            return Cache[736] ?? DecodeAndCache(736, 0, 0);
        }

        public static string GetString737()
        {
            return Cache[737] ?? DecodeAndCache(737, 0, 0);
        }

        public static string GetString738()
        {
            return Cache[738] ?? DecodeAndCache(738, 0, 0);
        }

        public static string GetString747()
        {
            return Cache[747] ?? DecodeAndCache(747, 0, 0);
        }

        public static string GetString748()
        {
            return Cache[748] ?? DecodeAndCache(748, 0, 0);
        }

        public static string GetString749()
        {
            return Cache[749] ?? DecodeAndCache(749, 0, 0);
        }

        public static string GetString751()
        {
            return Cache[751] ?? DecodeAndCache(751, 0, 0);
        }

        public static string GetString759()
        {
            return Cache[759] ?? DecodeAndCache(759, 0, 0);
        }

        public static string GetString770()
        {
            return Cache[770] ?? DecodeAndCache(770, 0, 0);
        }

        public static string GetString771()
        {
            return Cache[771] ?? DecodeAndCache(771, 0, 0);
        }

        public static string GetString772()
        {
            return Cache[772] ?? DecodeAndCache(772, 0, 0);
        }

        public static string GetString773()
        {
            return Cache[773] ?? DecodeAndCache(773, 0, 0);
        }

        public static string GetString774()
        {
            return Cache[774] ?? DecodeAndCache(774, 0, 0);
        }

        public static string GetString775()
        {
            return Cache[775] ?? DecodeAndCache(775, 0, 0);
        }

        public static string GetString776()
        {
            return Cache[776] ?? DecodeAndCache(776, 0, 0);
        }

        public static string GetString777()
        {
            return Cache[777] ?? DecodeAndCache(777, 0, 0);
        }

        public static string GetString778()
        {
            return Cache[778] ?? DecodeAndCache(778, 0, 0);
        }

        public static string GetString779()
        {
            return Cache[779] ?? DecodeAndCache(779, 0, 0);
        }

        public static string GetString780()
        {
            return Cache[780] ?? DecodeAndCache(780, 0, 0);
        }

        public static string GetString781()
        {
            return Cache[781] ?? DecodeAndCache(781, 0, 0);
        }

        public static string GetString782()
        {
            return Cache[782] ?? DecodeAndCache(782, 0, 0);
        }

        public static string GetString783()
        {
            return Cache[783] ?? DecodeAndCache(783, 0, 0);
        }

        public static string GetString784()
        {
            return Cache[784] ?? DecodeAndCache(784, 0, 0);
        }

        public static string GetString785()
        {
            return Cache[785] ?? DecodeAndCache(785, 0, 0);
        }

        public static string GetString786()
        {
            return Cache[786] ?? DecodeAndCache(786, 0, 0);
        }

        public static string GetString787()
        {
            return Cache[787] ?? DecodeAndCache(787, 0, 0);
        }

        public static string GetString788()
        {
            return Cache[788] ?? DecodeAndCache(788, 0, 0);
        }

        public static string GetString789()
        {
            return Cache[789] ?? DecodeAndCache(789, 0, 0);
        }

        public static string GetString790()
        {
            return Cache[790] ?? DecodeAndCache(790, 0, 0);
        }

        public static string GetString791()
        {
            return Cache[791] ?? DecodeAndCache(791, 0, 0);
        }

        public static string GetString792()
        {
            return Cache[792] ?? DecodeAndCache(792, 0, 0);
        }

        public static string GetString793()
        {
            return Cache[793] ?? DecodeAndCache(793, 0, 0);
        }

        public static string GetString794()
        {
            return Cache[794] ?? DecodeAndCache(794, 0, 0);
        }

        public static string GetString795()
        {
            return Cache[795] ?? DecodeAndCache(795, 0, 0);
        }

        public static string GetString796()
        {
            return Cache[796] ?? DecodeAndCache(796, 0, 0);
        }

        public static string GetString797()
        {
            return Cache[797] ?? DecodeAndCache(797, 0, 0);
        }

        public static string GetString798()
        {
            return Cache[798] ?? DecodeAndCache(798, 0, 0);
        }

        public static string GetString799()
        {
            return Cache[799] ?? DecodeAndCache(799, 0, 0);
        }

        public static string GetString800()
        {
            return Cache[800] ?? DecodeAndCache(800, 0, 0);
        }

        public static string GetString801()
        {
            return Cache[801] ?? DecodeAndCache(801, 0, 0);
        }

        public static string GetString802()
        {
            return Cache[802] ?? DecodeAndCache(802, 0, 0);
        }

        public static string GetString803()
        {
            return Cache[803] ?? DecodeAndCache(803, 0, 0);
        }

        public static string GetString804()
        {
            return Cache[804] ?? DecodeAndCache(804, 0, 0);
        }

        public static string GetString805()
        {
            return Cache[805] ?? DecodeAndCache(805, 0, 0);
        }

        public static string GetString806()
        {
            return Cache[806] ?? DecodeAndCache(806, 0, 0);
        }

        public static string GetString807()
        {
            return Cache[807] ?? DecodeAndCache(807, 0, 0);
        }

        public static string GetString808()
        {
            return Cache[808] ?? DecodeAndCache(808, 0, 0);
        }

        public static string GetString809()
        {
            return Cache[809] ?? DecodeAndCache(809, 0, 0);
        }

        public static string GetString810()
        {
            return Cache[810] ?? DecodeAndCache(810, 0, 0);
        }

        public static string GetString811()
        {
            return Cache[811] ?? DecodeAndCache(811, 0, 0);
        }

        public static string GetString812()
        {
            return Cache[812] ?? DecodeAndCache(812, 0, 0);
        }

        public static string GetString813()
        {
            return Cache[813] ?? DecodeAndCache(813, 0, 0);
        }

        public static string GetString814()
        {
            return Cache[814] ?? DecodeAndCache(814, 0, 0);
        }

        public static string GetString815()
        {
            return Cache[815] ?? DecodeAndCache(815, 0, 0);
        }

        public static string GetString816()
        {
            return Cache[816] ?? DecodeAndCache(816, 0, 0);
        }

        public static string GetString817()
        {
            return Cache[817] ?? DecodeAndCache(817, 0, 0);
        }

        public static string GetString818()
        {
            return Cache[818] ?? DecodeAndCache(818, 0, 0);
        }

        public static string GetString819()
        {
            return Cache[819] ?? DecodeAndCache(819, 0, 0);
        }

        public static string GetString820()
        {
            return Cache[820] ?? DecodeAndCache(820, 0, 0);
        }

        public static string GetString845()
        {
            return Cache[845] ?? DecodeAndCache(845, 0, 0);
        }

        public static string GetString856()
        {
            return Cache[856] ?? DecodeAndCache(856, 0, 0);
        }

        public static string GetString859()
        {
            return Cache[859] ?? DecodeAndCache(859, 0, 0);
        }

        public static string GetString860()
        {
            return Cache[860] ?? DecodeAndCache(860, 0, 0);
        }

        public static string GetString861()
        {
            return Cache[861] ?? DecodeAndCache(861, 0, 0);
        }

        public static string GetString862()
        {
            return Cache[862] ?? DecodeAndCache(862, 0, 0);
        }

        public static string GetString863()
        {
            return Cache[863] ?? DecodeAndCache(863, 0, 0);
        }

        public static string GetString864()
        {
            return Cache[864] ?? DecodeAndCache(864, 0, 0);
        }

        public static string GetString865()
        {
            return Cache[865] ?? DecodeAndCache(865, 0, 0);
        }

        public static string GetString866()
        {
            return Cache[866] ?? DecodeAndCache(866, 0, 0);
        }

        public static string GetString867()
        {
            return Cache[867] ?? DecodeAndCache(867, 0, 0);
        }

        public static string GetString868()
        {
            return Cache[868] ?? DecodeAndCache(868, 0, 0);
        }

        public static string GetString869()
        {
            return Cache[869] ?? DecodeAndCache(869, 0, 0);
        }

        public static string GetString870()
        {
            return Cache[870] ?? DecodeAndCache(870, 0, 0);
        }

        public static string GetString871()
        {
            return Cache[871] ?? DecodeAndCache(871, 0, 0);
        }

        public static string GetString872()
        {
            return Cache[872] ?? DecodeAndCache(872, 0, 0);
        }

        public static string GetString873()
        {
            return Cache[873] ?? DecodeAndCache(873, 0, 0);
        }

        public static string GetString874()
        {
            return Cache[874] ?? DecodeAndCache(874, 0, 0);
        }

        public static string GetString875()
        {
            return Cache[875] ?? DecodeAndCache(875, 0, 0);
        }

        public static string GetString876()
        {
            return Cache[876] ?? DecodeAndCache(876, 0, 0);
        }

        public static string GetString877()
        {
            return Cache[877] ?? DecodeAndCache(877, 0, 0);
        }

        public static string GetString878()
        {
            return Cache[878] ?? DecodeAndCache(878, 0, 0);
        }

        public static string GetString879()
        {
            return Cache[879] ?? DecodeAndCache(879, 0, 0);
        }

        public static string GetString880()
        {
            return Cache[880] ?? DecodeAndCache(880, 0, 0);
        }

        public static string GetString881()
        {
            return Cache[881] ?? DecodeAndCache(881, 0, 0);
        }

        public static string GetString882()
        {
            return Cache[882] ?? DecodeAndCache(882, 0, 0);
        }

        public static string GetString883()
        {
            return Cache[883] ?? DecodeAndCache(883, 0, 0);
        }

        public static string GetString884()
        {
            return Cache[884] ?? DecodeAndCache(884, 0, 0);
        }

        public static string GetString885()
        {
            return Cache[885] ?? DecodeAndCache(885, 0, 0);
        }

        public static string GetString886()
        {
            return Cache[886] ?? DecodeAndCache(886, 0, 0);
        }

        public static string GetString887()
        {
            return Cache[887] ?? DecodeAndCache(887, 0, 0);
        }

        public static string GetString888()
        {
            return Cache[888] ?? DecodeAndCache(888, 0, 0);
        }

        public static string GetString889()
        {
            return Cache[889] ?? DecodeAndCache(889, 0, 0);
        }

        public static string GetString890()
        {
            return Cache[890] ?? DecodeAndCache(890, 0, 0);
        }

        public static string GetString891()
        {
            return Cache[891] ?? DecodeAndCache(891, 0, 0);
        }

        public static string GetString892()
        {
            return Cache[892] ?? DecodeAndCache(892, 0, 0);
        }

        public static string GetString893()
        {
            return Cache[893] ?? DecodeAndCache(893, 0, 0);
        }

        public static string GetString894()
        {
            return Cache[894] ?? DecodeAndCache(894, 0, 0);
        }

        public static string GetString895()
        {
            return Cache[895] ?? DecodeAndCache(895, 0, 0);
        }

        public static string GetString896()
        {
            return Cache[896] ?? DecodeAndCache(896, 0, 0);
        }

        public static string GetString897()
        {
            return Cache[897] ?? DecodeAndCache(897, 0, 0);
        }

        public static string GetString898()
        {
            return Cache[898] ?? DecodeAndCache(898, 0, 0);
        }

        public static string GetString899()
        {
            return Cache[899] ?? DecodeAndCache(899, 0, 0);
        }

        public static string GetString900()
        {
            return Cache[900] ?? DecodeAndCache(900, 0, 0);
        }

        public static string GetString901()
        {
            return Cache[901] ?? DecodeAndCache(901, 0, 0);
        }

        public static string GetString902()
        {
            return Cache[902] ?? DecodeAndCache(902, 0, 0);
        }

        public static string GetString922()
        {
            return Cache[922] ?? DecodeAndCache(922, 0, 0);
        }

        public static string GetString923()
        {
            return Cache[923] ?? DecodeAndCache(923, 0, 0);
        }

        public static string GetString924()
        {
            return Cache[924] ?? DecodeAndCache(924, 0, 0);
        }

        public static string GetString925()
        {
            return Cache[925] ?? DecodeAndCache(925, 0, 0);
        }

        public static string GetString926()
        {
            return Cache[926] ?? DecodeAndCache(926, 0, 0);
        }

        public static string GetString927()
        {
            return Cache[927] ?? DecodeAndCache(927, 0, 0);
        }

        public static string GetString928()
        {
            return Cache[928] ?? DecodeAndCache(928, 0, 0);
        }

        public static string GetString929()
        {
            return Cache[929] ?? DecodeAndCache(929, 0, 0);
        }

        public static string GetString930()
        {
            return Cache[930] ?? DecodeAndCache(930, 0, 0);
        }

        public static string GetString931()
        {
            return Cache[931] ?? DecodeAndCache(931, 0, 0);
        }

        public static string GetString932()
        {
            return Cache[932] ?? DecodeAndCache(932, 0, 0);
        }

        public static string GetString933()
        {
            return Cache[933] ?? DecodeAndCache(933, 0, 0);
        }

        public static string GetString934()
        {
            return Cache[934] ?? DecodeAndCache(934, 0, 0);
        }

        public static string GetString935()
        {
            return Cache[935] ?? DecodeAndCache(935, 0, 0);
        }

        public static string GetString936()
        {
            return Cache[936] ?? DecodeAndCache(936, 0, 0);
        }

        public static string GetString937()
        {
            return Cache[937] ?? DecodeAndCache(937, 0, 0);
        }

        public static string GetString938()
        {
            return Cache[938] ?? DecodeAndCache(938, 0, 0);
        }

        public static string GetString939()
        {
            return Cache[939] ?? DecodeAndCache(939, 0, 0);
        }

        public static string GetString945()
        {
            return Cache[945] ?? DecodeAndCache(945, 0, 0);
        }

        public static string GetString946()
        {
            return Cache[946] ?? DecodeAndCache(946, 0, 0);
        }

        public static string GetString947()
        {
            return Cache[947] ?? DecodeAndCache(947, 0, 0);
        }

        public static string GetString948()
        {
            return Cache[948] ?? DecodeAndCache(948, 0, 0);
        }

        public static string GetString949()
        {
            return Cache[949] ?? DecodeAndCache(949, 0, 0);
        }

        public static string GetString950()
        {
            return Cache[950] ?? DecodeAndCache(950, 0, 0);
        }

        public static string ContentLengthMismatchMessage()
        {
            return Cache[1271] ?? DecodeAndCache(1271, 0, 0);
        }

        public static string DownloadSizeMismatchMessage()
        {
            return Cache[1272] ?? DecodeAndCache(1272, 0, 0);
        }

        public static string DownloadTooLargeMessage()
        {
            return Cache[1273] ?? DecodeAndCache(1273, 0, 0);
        }

        public static string DownloadingFileMessage()
        {
            return Cache[1274] ?? DecodeAndCache(1274, 0, 0);
        }

        public static string EncryptedHashMismatchMessage()
        {
            return Cache[1275] ?? DecodeAndCache(1275, 0, 0);
        }

        public static string GetPrefixedTokenTail()
        {
            return Cache[1276] ?? DecodeAndCache(1276, 0, 0);
        }

        public static string HashMismatchMessage()
        {
            return Cache[1277] ?? DecodeAndCache(1277, 0, 0);
        }

        public static string InstalledFileInvalidMessage()
        {
            return Cache[1278] ?? DecodeAndCache(1278, 0, 0);
        }

        public static string InstallingFileMessage()
        {
            return Cache[1279] ?? DecodeAndCache(1279, 0, 0);
        }

        public static string InvalidMountLayout()
        {
            return Cache[1280] ?? DecodeAndCache(1280, 0, 0);
        }

        public static string ManifestTooLargeMessage()
        {
            return Cache[1281] ?? DecodeAndCache(1281, 0, 0);
        }

        public static string ListSeparator()
        {
            return Cache[1282] ?? DecodeAndCache(1282, 0, 0);
        }

        public static string MissingContentKeyMessage()
        {
            return Cache[1283] ?? DecodeAndCache(1283, 0, 0);
        }

        public static string MissingDownloadUrlMessage()
        {
            return Cache[1284] ?? DecodeAndCache(1284, 0, 0);
        }

        public static string MissingUrlsMessage()
        {
            return Cache[1285] ?? DecodeAndCache(1285, 0, 0);
        }

        public static string MountPrefixSuffix()
        {
            return Cache[1286] ?? DecodeAndCache(1286, 0, 0);
        }

        public static string PreparingFileMessage()
        {
            return Cache[1287] ?? DecodeAndCache(1287, 0, 0);
        }

        public static string RedirectNotAllowedMessage()
        {
            return Cache[1288] ?? DecodeAndCache(1288, 0, 0);
        }

        public static string RequestFailedMessage()
        {
            return Cache[1289] ?? DecodeAndCache(1289, 0, 0);
        }

        public static string RetryingInfix()
        {
            return Cache[1290] ?? DecodeAndCache(1290, 0, 0);
        }

        public static string RetryingPrefix()
        {
            return Cache[1291] ?? DecodeAndCache(1291, 0, 0);
        }

        public static string TempFileSuffix()
        {
            return Cache[1292] ?? DecodeAndCache(1292, 0, 0);
        }

        public static string UsingCachedFileMessage()
        {
            return Cache[1293] ?? DecodeAndCache(1293, 0, 0);
        }

        public static string VerifyingFileMessage()
        {
            return Cache[1294] ?? DecodeAndCache(1294, 0, 0);
        }

        public static string lL()
        {
            return Cache[1295] ?? DecodeAndCache(1295, 0, 0);
        }

        public static string UpdateInstalledMessage()
        {
            return Cache[1296] ?? DecodeAndCache(1296, 0, 0);
        }

        public static string DeferredInstallFailedPrefix()
        {
            return Cache[1297] ?? DecodeAndCache(1297, 0, 0);
        }

        public static string GameRunningMessage()
        {
            return Cache[1298] ?? DecodeAndCache(1298, 0, 0);
        }

        public static string DeferredInstallSemaphoreName()
        {
            return Cache[1299] ?? DecodeAndCache(1299, 0, 0);
        }
    }
}
