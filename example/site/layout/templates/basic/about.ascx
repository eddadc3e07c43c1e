<%@ Control Language="C#" %><div class="about">basic about</div>
