<?xml version="1.0" encoding="utf-8"?>
<!--
   Turns the report XML that ComplianceReporter.DoSaveReport writes into an HTML page:
   the header groups, a summary of the tests, then each test with its trial summary table
   and its stored trials (worst first) and their items.
-->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
   <xsl:output method="html" encoding="utf-8" indent="yes"/>

   <xsl:variable name="marginReporting" select="/ComplianceReporter/MarginReporting/MarginReporting = 'true'"/>
   <xsl:variable name="warnAt" select="number(/ComplianceReporter/MarginReporting/WarningAtPercent)"/>
   <xsl:variable name="criticalAt" select="number(/ComplianceReporter/MarginReporting/CriticalAtPercent)"/>

   <xsl:template match="/">
      <html>
         <head>
            <title>Compliance Test Report</title>
            <style type="text/css">
               body { font-family: Arial, Helvetica, sans-serif; font-size: 10pt; }
               table { border-collapse: collapse; margin-bottom: 1em; }
               th, td { border: 1px solid #999999; padding: 2px 6px; text-align: left; }
               th { background-color: #dddddd; }
               .pass, .PASS { color: #007000; font-weight: bold; }
               .fail, .FAIL { color: #ffffff; background-color: #c00000; font-weight: bold; }
               .warn, .WARNING { background-color: #ffd000; }
               .SUMMARY_ROW td { background-color: #eeeeee; font-style: italic; }
               .test { border-top: 2px solid #333333; margin-top: 2em; }
            </style>
         </head>
         <body>
            <h1>Compliance Test Report</h1>
            <xsl:apply-templates select="ComplianceReporter/ReportHeader/ReportHeaderGroups/ReportHeaderGroup"/>

            <h2>Summary</h2>
            <table>
               <tr><th>Test</th><th>Result</th><th>Trials</th><th>Actual Value (worst)</th><th>Margin (worst)</th></tr>
               <xsl:for-each select="ComplianceReporter/TestResults/Result">
                  <xsl:variable name="worst" select="TrialResults/Reference[1]"/>
                  <tr>
                     <td><a href="#test{TestID}"><xsl:value-of select="TestName"/></a></td>
                     <td><xsl:call-template name="passFail"><xsl:with-param name="pass" select="Pass"/></xsl:call-template></td>
                     <td><xsl:value-of select="NumTrials"/></td>
                     <td><xsl:value-of select="$worst/ActualValue"/></td>
                     <xsl:call-template name="marginCell">
                        <xsl:with-param name="pass" select="$worst/Pass"/>
                        <xsl:with-param name="margin" select="$worst/Margin"/>
                     </xsl:call-template>
                  </tr>
               </xsl:for-each>
            </table>

            <xsl:apply-templates select="ComplianceReporter/TestResults/Result"/>
         </body>
      </html>
   </xsl:template>

   <xsl:template match="ReportHeaderGroup">
      <h3><xsl:value-of select="GroupName"/></h3>
      <table>
         <xsl:for-each select="ReportHeaderItems/ReportHeaderItem">
            <tr><th><xsl:value-of select="Name"/></th><td><xsl:value-of select="Value"/></td></tr>
         </xsl:for-each>
      </table>
   </xsl:template>

   <xsl:template match="Result">
      <div class="test">
         <h2 id="test{TestID}"><xsl:value-of select="TestName"/> (<xsl:value-of select="TestID"/>)</h2>
         <p>
            Result: <xsl:call-template name="passFail"><xsl:with-param name="pass" select="Pass"/></xsl:call-template>
            &#160; Trials run: <xsl:value-of select="NumTrials"/>
            &#160; Trials shown: <xsl:value-of select="count(TrialResults/Reference)"/> (worst first)
         </p>
         <xsl:if test="count(TrialResults/Reference) &gt; 1">
            <xsl:apply-templates select="TrialSummaryTables/TrialSummaryTable[@Type = 'TRIAL_SUMMARY']"/>
         </xsl:if>
         <xsl:apply-templates select="TrialResults/Reference"/>
      </div>
   </xsl:template>

   <xsl:template match="TrialSummaryTable">
      <table>
         <caption>Trial summary: <xsl:value-of select="Name"/></caption>
         <tr>
            <xsl:for-each select="Header/Column"><th><xsl:value-of select="Name"/></th></xsl:for-each>
         </tr>
         <xsl:for-each select="Rows/Row">
            <tr class="{@Type}">
               <xsl:for-each select="Columns/Column">
                  <td class="{@MarkupType}"><xsl:value-of select="Name"/></td>
               </xsl:for-each>
            </tr>
         </xsl:for-each>
      </table>
   </xsl:template>

   <!-- one trial: TrialResults/Reference -->
   <xsl:template match="TrialResults/Reference">
      <h3>
         Trial <xsl:value-of select="TrialNum + 1"/>:
         <xsl:call-template name="passFail"><xsl:with-param name="pass" select="Pass"/></xsl:call-template>
      </h3>
      <table>
         <tr><th>Description</th><th>Measured Value</th><th>Limits</th><th>Result</th><th>Margin</th></tr>
         <xsl:for-each select="TrialReferences/*">
            <tr>
               <td><xsl:value-of select="ActualDescriptor"/></td>
               <td>
                  <xsl:choose>
                     <xsl:when test="IsFixedWidthText = 'true'"><pre><xsl:value-of select="ActualValue"/></pre></xsl:when>
                     <xsl:otherwise><xsl:value-of select="ActualValue"/></xsl:otherwise>
                  </xsl:choose>
                  <xsl:if test="string(LinkFile) != ''">
                     &#160;<a href="{translate(LinkFile, '\', '/')}"><xsl:value-of select="LinkText"/></a>
                  </xsl:if>
               </td>
               <td><xsl:value-of select="TestDescriptor"/></td>
               <td>
                  <xsl:if test="Pass">
                     <xsl:call-template name="passFail"><xsl:with-param name="pass" select="Pass"/></xsl:call-template>
                  </xsl:if>
               </td>
               <xsl:call-template name="marginCell">
                  <xsl:with-param name="pass" select="Pass"/>
                  <xsl:with-param name="margin" select="Margin"/>
               </xsl:call-template>
            </tr>
            <xsl:if test="string(ImageFile) != ''">
               <tr>
                  <td colspan="5">
                     <div><xsl:value-of select="ImageCaption"/></div>
                     <img src="{translate(ImageFile, '\', '/')}" alt="{ReportImageDescription}"/>
                  </td>
               </tr>
            </xsl:if>
         </xsl:for-each>
      </table>
   </xsl:template>

   <xsl:template name="passFail">
      <xsl:param name="pass"/>
      <xsl:choose>
         <xsl:when test="string($pass) = 'false'"><span class="fail">FAIL</span></xsl:when>
         <xsl:otherwise><span class="pass">PASS</span></xsl:otherwise>
      </xsl:choose>
   </xsl:template>

   <!-- margin in percent, marked as failed, or below the critical / warning level when margin reporting is on -->
   <xsl:template name="marginCell">
      <xsl:param name="pass"/>
      <xsl:param name="margin"/>
      <xsl:variable name="m" select="number($margin)"/>
      <xsl:variable name="class">
         <xsl:choose>
            <xsl:when test="string($margin) = ''"/>
            <xsl:when test="string($pass) = 'false'">fail</xsl:when>
            <xsl:when test="$marginReporting and $m &lt; $criticalAt">fail</xsl:when>
            <xsl:when test="$marginReporting and $m &lt; $warnAt">warn</xsl:when>
         </xsl:choose>
      </xsl:variable>
      <td class="{$class}">
         <xsl:if test="string($margin) != ''"><xsl:value-of select="$margin"/> %</xsl:if>
      </td>
   </xsl:template>
</xsl:stylesheet>
